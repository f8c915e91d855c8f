namespace priroRo.Organizer.OP.DAL
{
    using System.Data.Entity;

    /// <summary>
    /// Class priroRoOrganizerContext.
    /// </summary>
    public class priroRoOrganizerContext : DbContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="priroRoOrganizerContext"/> class.
        /// </summary>
        public priroRoOrganizerContext()
            : base(DatabaseConfiguration.ConnectionString)
        {
            // Passing null turns off EF's automatic creation and initialization, so schema changes
            // come only through ApplyLatestMigration.
            Database.SetInitializer<priroRoOrganizerContext>(null);
            // Plain entities without proxies serialize to JSON directly; related data loads only
            // through Include.
            this.Configuration.ProxyCreationEnabled = false;
            this.Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// Gets or sets the label groups.
        /// </summary>
        /// <value>The label groups.</value>
        public virtual DbSet<LabelGroup> LabelGroups { get; set; }

        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        /// <value>The documents.</value>
        public virtual DbSet<Document> Documents { get; set; }

        /// <summary>
        /// Gets or sets the document versions.
        /// </summary>
        /// <value>The document versions.</value>
        public virtual DbSet<DocumentVersion> DocumentVersions { get; set; }

        /// <summary>
        /// Gets or sets the logs.
        /// </summary>
        /// <value>The logs.</value>
        public virtual DbSet<Log> Logs { get; set; }

        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public virtual DbSet<Label> Labels { get; set; }

        /// <summary>
        /// Gets or sets the general users.
        /// </summary>
        /// <value>The general users.</value>
        public virtual DbSet<User> Users { get; set; }

        /// <summary>
        /// Overrides the ModelCreating function
        /// Creates manual joins with multiple columns
        /// Set Column fixed length for databases that needs it
        /// If you change the Entity, you need to create a migration script
        /// to update the database. 
        /// </summary>
        /// <param name="modelBuilder">DbModelBuilder.</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Fixed-length columns, char(12) and char(10), are needed for the schema the
            // migrations create.
            modelBuilder.Entity<Document>().Property(e => e.PriroRoID).IsFixedLength();

            modelBuilder.Entity<Document>().HasMany(e => e.Labels)
              .WithMany(e => e.Documents).Map(m =>
              {
                  // The join table name and key column names must match the existing migrations;
                  // renaming them needs a new migration.
                  m.ToTable("DocumentLabels").MapLeftKey("DocumentID").MapRightKey("LabelID");
              });

            modelBuilder.Entity<Label>().Property(e => e.Color).IsFixedLength();

            modelBuilder.Entity<Label>().HasMany(e => e.Users)
                .WithMany(e => e.Labels).Map(m =>
                {
                    m.ToTable("LabelUsers").MapLeftKey("LabelID").MapRightKey("Username");
                });
        }
    }
}
