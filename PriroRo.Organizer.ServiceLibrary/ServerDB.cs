using System;
using System.Collections.Generic;
using System.Data.Objects;

namespace PriroRo.Organizer.ServiceLibrary
{
    /// <summary>
    /// The server's own data (document versions, audit log, users and the tags linked to them),
    /// read through the ServerDB model that ServiceSettings.EntityConnectionStringEx names.
    /// </summary>
    public class ServerDBContainer : ObjectContext
    {
        public ServerDBContainer(string connectionString) : base(connectionString, "ServerDBContainer")
        {
            ContextOptions.ProxyCreationEnabled = false;
        }

        private ObjectSet<DocumentVersion> _documentVersions;
        public ObjectSet<DocumentVersion> DocumentVersions
        {
            get { return _documentVersions ?? (_documentVersions = CreateObjectSet<DocumentVersion>("DocumentVersions")); }
        }

        private ObjectSet<Log> _logs;
        public ObjectSet<Log> Logs
        {
            get { return _logs ?? (_logs = CreateObjectSet<Log>("Logs")); }
        }

        private ObjectSet<User> _users;
        public ObjectSet<User> Users
        {
            get { return _users ?? (_users = CreateObjectSet<User>("Users")); }
        }

        public void AddToUsers(User user)
        {
            AddObject("Users", user);
        }

        private ObjectSet<Tag> _tags;
        public ObjectSet<Tag> Tags
        {
            get { return _tags ?? (_tags = CreateObjectSet<Tag>("Tags")); }
        }
    }

    /// <summary>
    /// One stored version of a document's file; the highest Version is the current file.
    /// </summary>
    public class DocumentVersion
    {
        public Guid ID { get; set; }
        public int Version { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public string FileName { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// An audit log entry: who did what to which label, label group or document.
    /// </summary>
    public class Log
    {
        public long ID { get; set; }
        public DateTime Time { get; set; }
        public string Username { get; set; }
        public string ObjectType { get; set; }
        public Guid ObjectIdentity { get; set; }
        public string ObjectValue { get; set; }
        public string Action { get; set; }
    }

    public class User
    {
        public User()
        {
            Tags = new List<Tag>();
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public bool? IsAdministrator { get; set; }

        /// <summary>
        /// The stored flags of PermissionsEnum.
        /// </summary>
        public int Permissions { get; set; }

        public IDataAccess.Permissions PermissionsEnum
        {
            get { return (IDataAccess.Permissions)Permissions; }
            set { Permissions = (int)value; }
        }

        /// <summary>
        /// The labels whose documents the user does not see.
        /// </summary>
        public ICollection<Tag> Tags { get; set; }
    }

    /// <summary>
    /// A label as the server's user links see it.
    /// </summary>
    public class Tag
    {
        public Tag()
        {
            Users = new List<User>();
        }

        public Guid ID { get; set; }
        public string Keyword { get; set; }
        public ICollection<User> Users { get; set; }
    }

    /// <summary>
    /// The fields a document list is filtered and sorted by.
    /// </summary>
    public class DocumentDto
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public DateTime DateImported { get; set; }
    }

    /// <summary>
    /// A label with the number of listed documents that carry it.
    /// </summary>
    public class LabelDto
    {
        public Entities.Label Label { get; set; }
        public int Count { get; set; }
    }
}
