using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    /// <inheritdoc />
    public partial class AddGoalsSupport : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
