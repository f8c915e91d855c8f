using System;
using System.Data;

namespace priroRo.Organizer.Backup
{
    /// <summary>
    /// The database part of a server backup (the .eobx/.eob file): the on-premise backup's
    /// BackupInformation table plus one table for each table of priroRoDB, with the columns of its
    /// schema script.
    /// </summary>
    public class BackupDataSet : OP.Backup.BackupDataSet
    {
        public BackupDataSet()
        {
            Categories = AddTable(new DataTable("Categories"), "ID", typeof(Guid), "Name", typeof(string));
            Tags = AddTable(new DataTable("Tags"), "ID", typeof(Guid), "Color", typeof(string), "Keyword", typeof(string), "CategoryID", typeof(Guid),
                "SortOrder", typeof(int), "AutoApply", typeof(bool), "AutoApplyWords", typeof(string));
            Documents = AddTable(new DocumentsDataTable(), "ID", typeof(Guid), "PriroRoID", typeof(string), "FileName", typeof(string), "Name", typeof(string),
                "Comments", typeof(string), "DateImported", typeof(DateTime), "DateLastUpdated", typeof(DateTime), "IsDeleted", typeof(bool), "DateDeleted", typeof(DateTime));
            DocumentVersions = AddTable(new DocumentVersionsDataTable(), "ID", typeof(Guid), "Version", typeof(int), "CreatedOn", typeof(DateTime),
                "CreatedBy", typeof(string), "FileName", typeof(string), "Notes", typeof(string));
            DocumentTags = AddTable(new DataTable("DocumentTags"), "DocumentID", typeof(Guid), "TagID", typeof(Guid));
            Users = AddTable(new DataTable("Users"), "Username", typeof(string), "Password", typeof(string), "IsAdministrator", typeof(bool), "Permissions", typeof(int));
            TagUsers = AddTable(new DataTable("TagUsers"), "TagID", typeof(Guid), "Username", typeof(string));
            DocumentsThumbnails = AddTable(new DocumentsThumbnailsDataTable(), "ID", typeof(Guid), "Thumbnail", typeof(byte[]));
        }

        private T AddTable<T>(T table, params object[] columns) where T : DataTable
        {
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            Tables.Add(table);
            return table;
        }

        public DataTable Categories { get; private set; }
        public DataTable Tags { get; private set; }
        public DocumentsDataTable Documents { get; private set; }
        public DocumentVersionsDataTable DocumentVersions { get; private set; }
        public DataTable DocumentTags { get; private set; }
        public DataTable Users { get; private set; }
        public DataTable TagUsers { get; private set; }
        public DocumentsThumbnailsDataTable DocumentsThumbnails { get; private set; }

        /// <summary>
        /// A table whose rows are of type TRow.
        /// </summary>
        public class RowTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            public RowTable(string name)
            {
                TableName = name;
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public TRow this[int index]
            {
                get { return (TRow)Rows[index]; }
            }

            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return (DataRow)Activator.CreateInstance(typeof(TRow), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { builder }, null);
            }
        }

        public class DocumentsDataTable : RowTable<DocumentsRow>
        {
            public DocumentsDataTable() : base("Documents") { }
        }

        public class DocumentVersionsDataTable : RowTable<DocumentVersionsRow>
        {
            public DocumentVersionsDataTable() : base("DocumentVersions") { }
        }

        public class DocumentsThumbnailsDataTable : RowTable<DocumentsThumbnailsRow>
        {
            public DocumentsThumbnailsDataTable() : base("DocumentsThumbnails") { }
        }

        public class DocumentsRow : DataRow
        {
            internal DocumentsRow(DataRowBuilder builder) : base(builder) { }

            public Guid ID { get { return (Guid)this["ID"]; } set { this["ID"] = value; } }
            public string FileName { get { return (string)this["FileName"]; } set { this["FileName"] = value; } }
            public DateTime DateImported { get { return (DateTime)this["DateImported"]; } set { this["DateImported"] = value; } }
            public string Comments { get { return (string)this["Comments"]; } set { this["Comments"] = value; } }
            public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
            public bool IsCommentsNull() { return IsNull("Comments"); }
            public bool IsNameNull() { return IsNull("Name"); }
        }

        public class DocumentVersionsRow : DataRow
        {
            internal DocumentVersionsRow(DataRowBuilder builder) : base(builder) { }

            public Guid ID { get { return (Guid)this["ID"]; } set { this["ID"] = value; } }
            public int Version { get { return (int)this["Version"]; } set { this["Version"] = value; } }
            public string FileName { get { return (string)this["FileName"]; } set { this["FileName"] = value; } }
        }

        public class DocumentsThumbnailsRow : DataRow
        {
            internal DocumentsThumbnailsRow(DataRowBuilder builder) : base(builder) { }

            public byte[] Thumbnail { get { return (byte[])this["Thumbnail"]; } set { this["Thumbnail"] = value; } }
        }
    }
}
