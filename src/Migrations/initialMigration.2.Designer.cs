namespace e_signature_dotnet.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    public partial class initialMigration : Migration
    {
    }
}
