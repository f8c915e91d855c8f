using System;
using System.Data;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// The database part of a backup, written as the .eobx file: one BackupInformation row with the
    /// time of the backup, and one table for each table of the SQLite database, with the file names
    /// of documents and versions replaced by the names they are stored under in the backup.
    /// </summary>
    public class BackupDataSet : DataSet
    {
        /// <summary>
        /// The database tables in the order they can be inserted without breaking a foreign key.
        /// </summary>
        public static readonly string[] DatabaseTables =
            { "LabelGroups", "Labels", "Documents", "DocumentVersions", "DocumentLabels", "Users", "UserLabels", "Logs" };

        public BackupDataSet()
        {
            DataSetName = "BackupDataSet";
            BackupInformation = new BackupInformationDataTable();
            Tables.Add(BackupInformation);
        }

        public BackupInformationDataTable BackupInformation { get; private set; }

        public class BackupInformationDataTable : TypedTableBase<BackupInformationRow>
        {
            public BackupInformationDataTable()
            {
                TableName = "BackupInformation";
                Columns.Add("DateAndTime", typeof(DateTime));
            }

            public BackupInformationRow AddBackupInformationRow(DateTime dateAndTime)
            {
                var row = (BackupInformationRow)NewRow();
                row.DateAndTime = dateAndTime;
                Rows.Add(row);
                return row;
            }

            protected override DataTable CreateInstance()
            {
                return new BackupInformationDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(BackupInformationRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new BackupInformationRow(builder);
            }
        }

        public class BackupInformationRow : DataRow
        {
            internal BackupInformationRow(DataRowBuilder builder) : base(builder)
            {
            }

            public DateTime DateAndTime
            {
                get { return (DateTime)this["DateAndTime"]; }
                set { this["DateAndTime"] = value; }
            }
        }
    }
}
