using e_signature_dotnet.Configurations.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace e_signature_dotnet.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20250219152113_addedChatMigrationsTables")]
    partial class addedChatMigrationsTables
    {
    }
}
