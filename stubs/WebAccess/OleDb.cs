//Stand-in for the OLE DB classes that WAdbAccess calls (Mono has no OLE DB, and the Access engine is Windows only):
//they hand on to SQLite through Mono.Data.Sqlite; the connection string's Data Source is the database file.
//They sit in this namespace, which WAdbAccess searches before System.Data.OleDb.
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Mono.Data.Sqlite;

namespace AutoDiscoverWeb.App_Code
{
    public class OleDbConnection
    {
        internal SqliteConnection sqliteConnection;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is taken and every other key, Provider included, is dropped,
            // whereas OLE DB picks its provider from that key.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            sqliteConnection = new SqliteConnection("Data Source=" + builder["Data Source"]);
        }

        public void Open()
        {
            sqliteConnection.Open();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction { sqliteTransaction = sqliteConnection.BeginTransaction() };
        }

        public void Close()
        {
            sqliteConnection.Close();
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction sqliteTransaction;
    }

    public class OleDbCommand
    {
        private SqliteCommand sqliteCommand = new SqliteCommand();

        public OleDbConnection Connection
        {
            set { sqliteCommand.Connection = value.sqliteConnection; }
        }

        public OleDbTransaction Transaction
        {
            set { sqliteCommand.Transaction = value.sqliteTransaction; }
        }

        public string CommandText
        {
            set { sqliteCommand.CommandText = value; }
        }

        public CommandType CommandType
        {
            set { sqliteCommand.CommandType = value; }
        }

        public OleDbParameterCollection Parameters
        {
            get { return new OleDbParameterCollection { sqliteParameters = sqliteCommand.Parameters }; }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader { sqliteReader = sqliteCommand.ExecuteReader() };
        }
    }

    //parameters are bound by their place, as OLE DB binds its ? marks
    public class OleDbParameterCollection
    {
        internal SqliteParameterCollection sqliteParameters;

        public void Clear()
        {
            sqliteParameters.Clear();
        }

        /// <summary>
        /// Name, type and size are ignored and an unnamed SqliteParameter comes back, unlike OLE
        /// DB, whose Add sets all three on a new OleDbParameter.
        /// </summary>
        public DbParameter Add(string name, OleDbType type, int size)
        {
            SqliteParameter parameter = new SqliteParameter();
            sqliteParameters.Add(parameter);
            return parameter;
        }
    }

    public class OleDbDataReader
    {
        internal SqliteDataReader sqliteReader;

        public bool HasRows
        {
            get { return sqliteReader.HasRows; }
        }

        public bool Read()
        {
            return sqliteReader.Read();
        }

        public int GetOrdinal(string name)
        {
            return sqliteReader.GetOrdinal(name);
        }

        public int GetInt32(int i)
        {
            return sqliteReader.GetInt32(i);
        }

        public void Close()
        {
            sqliteReader.Close();
        }
    }
}
