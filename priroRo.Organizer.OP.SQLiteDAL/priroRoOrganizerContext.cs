/*
 * EF Core context over a SQLite database whose file path comes from the shared configuration. It
 * declares search indexes and the composite keys of both join entities and of document versions.
 * It also wires the document–label and user–label many-to-many links. SaveChanges first writes
 * each added or modified document's thumbnail bytes to a file in the document directory, and only
 * then saves the database.
 */
using priroRo.Organizer.OP.Common;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class priroRoOrganizerContext : DbContext
    {
        public DbSet<LabelGroup> LabelGroups { get; set; }
        public DbSet<Label> Labels { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<DocumentVersion> DocumentVersions { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<User> Users { get; set; }
        
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The configuration is read whenever a context instance is configured, so each new
            // context picks up the current path.
            optionsBuilder.UseSqlite("Data Source=" + priroRoOrganizerConfiguration.Instance.DatabaseFilePath);
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Label>()
                .HasIndex(l => l.Keyword);

            // Unique, so no two documents share a FileName, which also keeps their thumbnail file
            // names distinct.
            modelBuilder.Entity<Document>()
                .HasIndex(d => d.FileName)
                .IsUnique();

            modelBuilder.Entity<Document>()
                .HasIndex(d => d.DateImported);

            modelBuilder.Entity<Document>()
                .HasIndex(d => d.Name);

            modelBuilder.Entity<Document>()
                .HasIndex(d => d.DateLastUpdated);

            modelBuilder.Entity<Document>()
                .HasIndex(d => d.PriroRoID);

            // Composite key, so a given document and label can be linked only once.
            modelBuilder.Entity<DocumentLabels>()
                .HasKey(dl => new { dl.DocumentId, dl.LabelId });

            modelBuilder.Entity<DocumentLabels>()
                .HasOne<Document>(dl => dl.Document)
                .WithMany(d => d.DocumentLabels)
                .HasForeignKey(dl => dl.DocumentId);

            modelBuilder.Entity<DocumentLabels>()
                .HasOne<Label>(dl => dl.Label)
                .WithMany(l => l.DocumentLabels)
                .HasForeignKey(dl => dl.LabelId);

            modelBuilder.Entity<DocumentVersion>()
                .HasKey(dv => new { dv.DocumentId, dv.Version });

            // Likewise, a user can be linked to a given label only once.
            modelBuilder.Entity<UserLabels>()
                .HasKey(ul => new { ul.Username, ul.LabelId });

            modelBuilder.Entity<UserLabels>()
                .HasOne<User>(ul => ul.User)
                .WithMany(u => u.UserLabels)
                .HasForeignKey(ul => ul.Username);

            modelBuilder.Entity<UserLabels>()
                .HasOne<Label>(ul => ul.Label)
                .WithMany(l => l.UserLabels)
                .HasForeignKey(ul => ul.LabelId);

            base.OnModelCreating(modelBuilder);
        }
        
        /// <summary>
        /// Deleted and unchanged documents are skipped, and a null Thumbnail writes nothing, so an
        /// existing thumbnail file is left in place.
        /// </summary>
        public override int SaveChanges()
        {
            //Handle File storage for thumbnails, not database storage for thumbnails
            foreach (var changes in ChangeTracker.Entries())
            {
                if (changes.Entity is Document)
                {
                    Document document = changes.Entity as Document;
                    // Thumbnail is not mapped, so changing only it leaves the entity Unchanged,
                    // and no file is written unless a mapped property also changed.
                    if (changes.State == EntityState.Added || changes.State == EntityState.Modified)
                    {
                        if (document.Thumbnail != null)
                        {
                            // WriteAllBytes replaces any existing file of the same name.
                            File.WriteAllBytes(Path.Combine(priroRoOrganizerConfiguration.Instance.DocumentDirectoryPath, document.ThumbnailFileName), document.Thumbnail);
                        }
                    }
                }
            }
                return base.SaveChanges();
        }    
    }
}
