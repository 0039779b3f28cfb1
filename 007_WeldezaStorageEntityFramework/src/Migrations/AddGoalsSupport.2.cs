using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(WeldezaDatabase))]
    [Migration("20240807062228_AddGoalsSupport")]
    public partial class AddGoalsSupport : Migration
    {
    }
}
