/*
 * Records the Entity Framework Core model of the SQLite database: each table's columns, keys,
 * indexes, length limits and cascading relationships. BuildModel first declares every entity's
 * columns, keys and indexes, then makes a second pass that wires the foreign keys between them.
 * Migration tooling compares the context's current model against this snapshot to produce the next
 * migration, so an edit here changes what later migrations contain.
 */
using System;
using priroRo.Organizer.OP.SQLiteDAL;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace priroRo.Organizer.OP.SQLiteDAL.Migrations
{
    /// <summary>
    /// Ties the snapshot to priroRoOrganizerContext, so tooling picks this snapshot for that
    /// context.
    /// </summary>
    [DbContext(typeof(priroRoOrganizerContext))]
    class priroRoOrganizerContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by full type-name strings, so the snapshot builds without depending
        /// on the entity classes' current shape.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Records the EF Core version that produced this snapshot.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.0-rtm-26452");

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.Document", b =>
                {
                    // The string key is generated on insert when none is supplied.
                    b.Property<string>("DocumentId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Comments");

                    // Nullable, unlike the non-null DateImported and DateLastUpdated; IsDeleted
                    // below is nullable too.
                    b.Property<DateTime?>("DateDeleted");

                    b.Property<DateTime>("DateImported");

                    b.Property<DateTime>("DateLastUpdated");

                    // Max lengths size the column in the model, but SQLite does not enforce text
                    // length.
                    b.Property<string>("PriroRoID")
                        .IsRequired()
                        .HasMaxLength(12);

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<bool?>("IsDeleted");

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    b.HasKey("DocumentId");

                    // These indexes are non-unique, so several documents may share a date,
                    // PriroRoID or Name.
                    b.HasIndex("DateImported");

                    b.HasIndex("DateLastUpdated");

                    b.HasIndex("PriroRoID");

                    // Unique: saving a second document with an existing FileName fails with a
                    // constraint violation.
                    b.HasIndex("FileName")
                        .IsUnique();

                    b.HasIndex("Name");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.DocumentLabels", b =>
                {
                    b.Property<string>("DocumentId");

                    b.Property<string>("LabelId");

                    // The composite key allows a label to be attached to a given document only
                    // once.
                    b.HasKey("DocumentId", "LabelId");

                    // Only LabelId gets its own index; DocumentId lookups use the key, whose
                    // leading column it is.
                    b.HasIndex("LabelId");

                    b.ToTable("DocumentLabels");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.DocumentVersion", b =>
                {
                    b.Property<string>("DocumentId");

                    // Neither key column is generated, so callers set Version; pairs such as
                    // (A,1), (A,2), (B,1) are valid.
                    b.Property<int>("Version");

                    b.Property<string>("CreatedBy")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<DateTime>("CreatedOn");

                    // Unlike Documents.FileName, this one carries no unique index.
                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("Notes");

                    b.HasKey("DocumentId", "Version");

                    b.ToTable("DocumentVersions");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.Label", b =>
                {
                    b.Property<string>("LabelId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AutoApply");

                    b.Property<string>("AutoApplyWords")
                        .HasMaxLength(255);

                    b.Property<string>("Color")
                        .IsRequired()
                        .HasMaxLength(10);

                    b.Property<string>("Keyword")
                        .IsRequired()
                        .HasMaxLength(100);

                    // Required, so every label belongs to a group.
                    b.Property<string>("LabelGroupId")
                        .IsRequired();

                    // Nullable, so a label may have no sort position.
                    b.Property<int?>("SortOrder");

                    b.HasKey("LabelId");

                    b.HasIndex("Keyword");

                    b.HasIndex("LabelGroupId");

                    b.ToTable("Labels");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.LabelGroup", b =>
                {
                    b.Property<string>("LabelGroupId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.HasKey("LabelGroupId");

                    b.ToTable("LabelGroups");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.Log", b =>
                {
                    // An integer key generated by the database on insert.
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    // One byte each, wide enough for any mix of the byte-based ActionType and
                    // ObjectType flags, at most 15 and 7.
                    b.Property<byte>("Action");

                    // No relationship is configured for Log, so its rows are not tied to the
                    // objects they name.
                    b.Property<string>("ObjectIdentity")
                        .IsRequired();

                    b.Property<byte>("ObjectType");

                    b.Property<string>("ObjectValue")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<DateTime>("Time");

                    b.Property<string>("Username")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("ID");

                    b.ToTable("Logs");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.User", b =>
                {
                    // The user name itself is the key, limited to 50 characters.
                    b.Property<string>("Username")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50);

                    b.Property<bool?>("IsAdministrator");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasMaxLength(50);

                    // A non-null int, wide enough for the Permission flags, whose full set is 255.
                    b.Property<int>("Permissions");

                    b.HasKey("Username");

                    b.ToTable("Users");
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.UserLabels", b =>
                {
                    b.Property<string>("Username");

                    b.Property<string>("LabelId");

                    // A user is linked to a given label at most once.
                    b.HasKey("Username", "LabelId");

                    b.HasIndex("LabelId");

                    b.ToTable("UserLabels");
                });

            // Relationships are declared after all entity types exist, so each HasOne can resolve
            // its target.
            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.DocumentLabels", b =>
                {
                    // Deleting a document or a label removes its link rows here.
                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.Document", "Document")
                        .WithMany("DocumentLabels")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.Label", "Label")
                        .WithMany("DocumentLabels")
                        .HasForeignKey("LabelId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.DocumentVersion", b =>
                {
                    // Deleting a document also deletes all of its versions.
                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.Document", "Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.Label", b =>
                {
                    // Cascades chain: deleting a group deletes its labels, and that deletes their
                    // DocumentLabels and UserLabels rows.
                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.LabelGroup", "LabelGroup")
                        .WithMany("Labels")
                        .HasForeignKey("LabelGroupId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("priroRo.Organizer.OP.SQLiteDAL.UserLabels", b =>
                {
                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.Label", "Label")
                        .WithMany("UserLabels")
                        .HasForeignKey("LabelId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a user removes only that user's UserLabels rows; the labels
                    // themselves remain.
                    b.HasOne("priroRo.Organizer.OP.SQLiteDAL.User", "User")
                        .WithMany("UserLabels")
                        .HasForeignKey("Username")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
