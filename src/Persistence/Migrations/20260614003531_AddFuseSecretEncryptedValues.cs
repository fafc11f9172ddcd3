/*
 * Adds the secret_encrypted_values table in the fuse schema, which stores encrypted secret
 * material as text: algorithm, key version, base64 nonce, ciphertext and tag, plus an AAD hash and
 * creation details. Up creates the table, then its two indexes, since each index needs the table
 * to exist first. Down removes the table again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Elveto.Fuse.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AddFuseSecretEncryptedValues : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is non-null; only ciphertext_base64 is unbounded text, while nonce and
            // tag are capped at 64 characters.
            migrationBuilder.CreateTable(
                name: "secret_encrypted_values",
                schema: "fuse",
                columns: table => new
                {
                    secret_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    value_version = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    algorithm = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    key_version = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    nonce_base64 = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ciphertext_base64 = table.Column<string>(type: "text", nullable: false),
                    tag_base64 = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    aad_hash = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    created_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    created_by = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets one secret hold many value versions, but any given
                    // secret_uid and value_version pair can exist only once.
                    table.PrimaryKey("PK_secret_encrypted_values", x => new { x.secret_uid, x.value_version });
                });

            // A non-unique index, so many rows may share one key version.
            migrationBuilder.CreateIndex(
                name: "IX_secret_encrypted_values_key_version",
                schema: "fuse",
                table: "secret_encrypted_values",
                column: "key_version");

            // Serves lookups of one secret's values ordered by creation time.
            migrationBuilder.CreateIndex(
                name: "IX_secret_encrypted_values_secret_uid_created_utc",
                schema: "fuse",
                table: "secret_encrypted_values",
                columns: new[] { "secret_uid", "created_utc" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored encrypted value; PostgreSQL drops the
            // table's indexes with it.
            migrationBuilder.DropTable(
                name: "secret_encrypted_values",
                schema: "fuse");
        }
    }
}
