// Stand-in for SQL Server, which can't be had here: runs LINQ to SQL's commands on
// SQLite (Mono.Data.Sqlite), adapting the T-SQL forms that SQLite rejects or misreads.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SayIt.Stubs
{
    public sealed class SqliteAsSqlServerFactory : DbProviderFactory
    {
        public static readonly SqliteAsSqlServerFactory Instance = new SqliteAsSqlServerFactory();

        public override DbConnection CreateConnection()
        {
            return new SqliteAsSqlServerConnection();
        }
    }

    public class SqliteAsSqlServerConnection : DbConnection
    {
        internal readonly DbConnection Inner = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqliteAsSqlServerTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqliteAsSqlServerCommand(this, Inner.CreateCommand());
        }
    }

    // LINQ to SQL checks that a transaction's Connection is its own connection.
    public class SqliteAsSqlServerTransaction : DbTransaction
    {
        private readonly DbConnection connection;
        internal readonly DbTransaction Inner;

        public SqliteAsSqlServerTransaction(DbConnection connection, DbTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class SqliteAsSqlServerCommand : DbCommand
    {
        private readonly DbCommand inner;
        private DbConnection connection;
        private DbTransaction transaction;

        public SqliteAsSqlServerCommand(DbConnection connection, DbCommand inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        // SELECT TOP (n) ... -> SELECT ... LIMIT n; SCOPE_IDENTITY() -> last_insert_rowid(); string + -> ||
        public static string Adapt(string sql)
        {
            // For example, SELECT TOP (1) [t0].[Id] FROM [Users] AS [t0] becomes SELECT [t0].[Id]
            // FROM [Users] AS [t0] LIMIT 1; only a TOP at the very start is rewritten.
            sql = Regex.Replace(sql, @"^SELECT TOP \((\d+)\) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
            // The semicolon ends LINQ to SQL's INSERT, which SQL Server runs with this SELECT as
            // one batch; last_insert_rowid gives the row id SQLite last assigned on this
            // connection.
            sql = sql.Replace("SELECT CONVERT(Int,SCOPE_IDENTITY()) AS [value]", ";SELECT last_insert_rowid() AS [value]");
            return sql.Replace(" + ", " || ");
        }

        public override string CommandText
        {
            get { return inner.CommandText; }
            set { inner.CommandText = Adapt(value); }
        }

        /// <summary>
        /// Kept on this wrapper only and never passed to the SQLite command, unlike SqlCommand,
        /// which aborts a command running past its timeout.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = value;
                inner.Connection = ((SqliteAsSqlServerConnection)value).Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = value;
                inner.Transaction = value == null ? null : ((SqliteAsSqlServerTransaction)value).Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        public override void Cancel()
        {
            inner.Cancel();
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return inner.ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }

        public override void Prepare()
        {
            inner.Prepare();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
