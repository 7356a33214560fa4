// Stand-in for SQL Server Compact (System.Data.SqlServerCe). The engine is Windows-only and not rebuilt:
// creating a database or opening a connection reports that it is not available.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        public SqlCeEngine(string connectionString)
        {
        }

        /// <summary>
        /// Throws in this stub; the real SqlCeEngine creates the database file.
        /// </summary>
        public void CreateDatabase()
        {
            throw new NotSupportedException("SQL Server Compact is not available.");
        }
    }

    public class SqlCeConnection : DbConnection
    {
        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return ""; } }
        public override string ServerVersion { get { return ""; } }
        public override ConnectionState State { get { return ConnectionState.Closed; } }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact is not available.");
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Throws in this stub, unlike SqlCeConnection, which opens the database, so State here
        /// always reads Closed.
        /// </summary>
        public override void Open()
        {
            throw new NotSupportedException("SQL Server Compact is not available.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("SQL Server Compact is not available.");
        }

        protected override DbCommand CreateDbCommand()
        {
            throw new NotSupportedException("SQL Server Compact is not available.");
        }
    }
}
