/*
 * Reverts the chat schema by removing the Assignees link to DocChats, dropping the six chat
 * tables, then removing the Assignees index and column that held that link.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace e_signature_dotnet.Migrations
{
    /// <inheritdoc />
    public partial class addedChatMigrationsTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key from Assignees goes first, because DocChats cannot be dropped while
            // Assignees still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Assignees_DocChats_DocChatId",
                table: "Assignees");

            migrationBuilder.DropTable(
                name: "DocChatFiles");

            migrationBuilder.DropTable(
                name: "DocChatMessages");

            migrationBuilder.DropTable(
                name: "DocChatReactions");

            migrationBuilder.DropTable(
                name: "DocChatSeens");

            migrationBuilder.DropTable(
                name: "DocChatLines");

            migrationBuilder.DropTable(
                name: "DocChats");

            // The index on DocChatId is removed before its column.
            migrationBuilder.DropIndex(
                name: "IX_Assignees_DocChatId",
                table: "Assignees");

            migrationBuilder.DropColumn(
                name: "DocChatId",
                table: "Assignees");
        }
    }
}
