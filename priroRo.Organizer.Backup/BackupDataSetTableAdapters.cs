using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace priroRo.Organizer.Backup.BackupDataSetTableAdapters
{
    /// <summary>
    /// Reads a priroRoDB table into the backup's table of the same name, and inserts the added
    /// rows of that table (the restore writes into an empty database).
    /// </summary>
    public abstract class TableAdapter<TTable> where TTable : DataTable
    {
        private static readonly System.Collections.Generic.Dictionary<Type, DbType> DbTypes = new System.Collections.Generic.Dictionary<Type, DbType>
        {
            { typeof(Guid), DbType.Guid }, { typeof(string), DbType.String }, { typeof(DateTime), DbType.DateTime },
            { typeof(bool), DbType.Boolean }, { typeof(int), DbType.Int32 }, { typeof(byte[]), DbType.Binary }
        };

        public SqlConnection Connection { get; set; }

        public int Fill(TTable table)
        {
            var columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
            using (var adapter = new SqlDataAdapter("SELECT " + columns + " FROM [" + table.TableName + "]", Connection))
                return adapter.Fill(table);
        }

        public int Update(TTable table)
        {
            return Update(table.Rows.Cast<DataRow>().ToArray());
        }

        public int Update(params DataRow[] rows)
        {
            if (rows.Length == 0)
                return 0;
            var table = rows[0].Table;
            var columns = table.Columns.Cast<DataColumn>().ToList();
            var insert = new SqlCommand("INSERT INTO [" + table.TableName + "] (" + string.Join(", ", columns.Select(c => "[" + c.ColumnName + "]")) +
                ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c.ColumnName)) + ")", Connection);
            foreach (var column in columns)
                insert.Parameters.Add(new SqlParameter("@" + column.ColumnName, new SqlParameter { DbType = DbTypes[column.DataType] }.SqlDbType) { SourceColumn = column.ColumnName });
            using (var adapter = new SqlDataAdapter { InsertCommand = insert })
                return adapter.Update(rows);
        }
    }

    public class CategoriesTableAdapter : TableAdapter<DataTable> { }
    public class TagsTableAdapter : TableAdapter<DataTable> { }
    public class DocumentsTableAdapter : TableAdapter<BackupDataSet.DocumentsDataTable> { }
    public class DocumentVersionsTableAdapter : TableAdapter<BackupDataSet.DocumentVersionsDataTable> { }
    public class DocumentTagsTableAdapter : TableAdapter<DataTable> { }
    public class UsersTableAdapter : TableAdapter<DataTable> { }
    public class TagUsersTableAdapter : TableAdapter<DataTable> { }

    public class DocumentsThumbnailsTableAdapter : TableAdapter<BackupDataSet.DocumentsThumbnailsDataTable>
    {
        /// <summary>
        /// The thumbnail row of one document.
        /// </summary>
        public BackupDataSet.DocumentsThumbnailsDataTable GetDataByID(Guid id)
        {
            var table = new BackupDataSet().DocumentsThumbnails;
            using (var adapter = new SqlDataAdapter("SELECT [ID], [Thumbnail] FROM [DocumentsThumbnails] WHERE [ID] = @ID", Connection))
            {
                adapter.SelectCommand.Parameters.AddWithValue("@ID", id);
                adapter.Fill(table);
            }
            return table;
        }
    }
}
