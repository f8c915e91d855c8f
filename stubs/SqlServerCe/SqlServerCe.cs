// Stand-in for SQL Server Compact (System.Data.SqlServerCe), a database engine of its own that no
// registry serves: it holds the two calls the data-migration wizard makes. No engine is here to
// read a Home edition database (.eodb), so opening one says so.
using System;
using System.Data;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public void Open()
        {
            throw new NotSupportedException("SQL Server Compact is not available on this machine, so the database " + ConnectionString + " cannot be opened.");
        }

        public void Dispose() { }
    }

    public sealed class SqlCeCommand
    {
        private readonly SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public string CommandText { get; }

        public IDataReader ExecuteReader()
        {
            connection.Open();
            return null;
        }
    }
}
