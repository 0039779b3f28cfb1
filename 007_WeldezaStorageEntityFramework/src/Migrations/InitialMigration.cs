using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Weldeza.Storage.EntityFramework.Migrations
{
    [DbContext(typeof(WeldezaDatabase))]
    [Migration("20210405060020_InitialMigration")]
    public partial class InitialMigration : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
