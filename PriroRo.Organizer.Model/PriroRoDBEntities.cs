/*
 * Entity Framework object context for the organizer database, exposing label groups, documents and
 * labels as object sets. Every constructor calls Initialize, which turns off proxy creation and
 * subscribes to materialization. As a result, each self-tracking entity loaded through this
 * context is marked unchanged and keeps the tracking flag it had. The object sets are created on
 * first access and cached for the life of the context.
 */
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Xml.Serialization;

[assembly: EdmSchemaAttribute()]
namespace PriroRo.Organizer.Entities
{
    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public class PriroRoDBEntities : ObjectContext
    {
        public const string ConnectionString = "name=PriroRoDBEntities";
        public const string ContainerName = "PriroRoDBEntities";

        #region Constructors
    
        /// <summary>
        /// Initializes a new PriroRoDBEntities object using the connection string found in the 'PriroRoDBEntities' section of the application configuration file.
        /// </summary>
        public PriroRoDBEntities() : base("name=PriroRoDBEntities", "PriroRoDBEntities")
        {
            Initialize();
        }

        /// <summary>
        /// Initialize a new PriroRoDBEntities object.
        /// </summary>
        public PriroRoDBEntities(string connectionString) : base(connectionString, "PriroRoDBEntities")
        {
            Initialize();
        }

        /// <summary>
        /// Initialize a new PriroRoDBEntities object.
        /// </summary>
        public PriroRoDBEntities(EntityConnection connection) : base(connection, "PriroRoDBEntities")
        {
            Initialize();
        }

        private void Initialize()
        {
            // With proxy creation off, queries return plain entity instances rather than
            // runtime-generated proxy subclasses.
            this.ContextOptions.ProxyCreationEnabled = false;
            ObjectMaterialized += new ObjectMaterializedEventHandler(HandleObjectMaterialized);
        }

        #endregion
        #region ObjectSet Properties
    
        private ObjectSet<LabelGroup> _labelGroups;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<LabelGroup> LabelGroups
        {
            // Created on first read and reused afterwards; the name passed must match an entity
            // set in the container.
            get { return  _labelGroups  ?? (_labelGroups = CreateObjectSet<LabelGroup>("LabelGroups")); }
        }
    
        private ObjectSet<Document> _documents;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Document> Documents
        {
            get { return  _documents  ?? (_documents = CreateObjectSet<Document>("Documents")); }
        }
    
        private ObjectSet<Label> _labels;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Label> Labels
        {
            get { return  _labels  ?? (_labels = CreateObjectSet<Label>("Labels")); }
        }

        #endregion
        #region AddTo Methods

        #endregion

        #region Event Handler
    
        void HandleObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
        {
            var entity = e.Entity as IObjectWithChangeTracker;
            if (entity != null)
            {
                // The flag is saved first, so whatever MarkAsUnchanged does to it, and even if it
                // throws, the entity leaves this handler with its original tracking setting.
                bool previousTrackingState = entity.ChangeTracker.ChangeTrackingEnabled;
                try
                {
                    entity.MarkAsUnchanged();
                }
                finally
                {
                    entity.ChangeTracker.ChangeTrackingEnabled = previousTrackingState;
                }
                // Runs only after the state reset and only for entities implementing the
                // change-tracker interface; other materialized objects pass through untouched.
                this.StoreReferenceKeyValues(entity);
            }
        }

        #endregion

    }

    #endregion
    
}
