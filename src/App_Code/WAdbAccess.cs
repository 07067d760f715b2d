/*
 * Opens a Jet OLE DB connection to the database file that the "bwdb_access" ODBC data source
 * points to, and runs parameterized lookups of project, node and port rows. init must run before
 * any query. It opens the connection, starts a transaction and binds both to one shared command,
 * which every query method reuses by overwriting its text and clearing and re-adding positional
 * parameters. close closes the connection and clears the state, so a later init opens it again.
 */
using System.Data;
using System.Data.OleDb;
using System.Text;
using Microsoft.Win32;

namespace AutoDiscoverWeb.App_Code
{
    public class WAdbAccess
    {
        /// <summary>
        /// Also serves as the open flag: non-null from a completed init until close, which is what
        /// both guards test.
        /// </summary>
        private string mdbFile;
        private OleDbConnection sqlConnection;
        private StringBuilder ConnectionStr;
        /// <summary>
        /// One command serves every query, so each method closes its reader before returning;
        /// otherwise the next ExecuteReader on this connection would fail.
        /// </summary>
        private OleDbCommand sqlcommand;
        private OleDbTransaction sqlTransaction;

        //open access database of the ODBC data source
        public void init()
        {
            // Repeated init calls do nothing while the connection is open.
            if (mdbFile == null)
            {
                mdbFile = GetOdbcDBQ("bwdb_access");
                ConnectionStr = new StringBuilder();
                ConnectionStr.AppendFormat("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", mdbFile);
                sqlConnection = new OleDbConnection(ConnectionStr.ToString());
                sqlcommand = new OleDbCommand();
                sqlConnection.Open();
                sqlcommand.Connection = sqlConnection;
                // With a local transaction pending, OleDbCommand refuses to execute unless its
                // Transaction property names it, hence the assignment below.
                sqlTransaction = sqlConnection.BeginTransaction();
                sqlcommand.Transaction = sqlTransaction;
            }
        }

        public void close()
        {
            // Calling close when init never ran, or twice, does nothing.
            if (mdbFile != null)
            {
                sqlConnection.Close();
                mdbFile = null;
            }
        }

        //read database file path of the ODBC data source from registry
        private static string GetOdbcDBQ(string dsnName)
        {
            // The native key is tried first; 32-bit data sources on 64-bit Windows are stored
            // under the Wow6432Node path instead.
            string keyPath = "SOFTWARE\\ODBC\\ODBC.INI\\" + dsnName;
            string wowKeyPath = "SOFTWARE\\Wow6432Node\\ODBC\\ODBC.INI\\" + dsnName;
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey key = localMachine.OpenSubKey(keyPath);
            if (key == null)
            {
                key = localMachine.OpenSubKey(wowKeyPath);
            }
            if (key == null)
            {
                // An empty string is returned when the data source is registered in neither view.
                return "";
            }
            return key.GetValue("DBQ").ToString();
        }

        public int GetProjID(string ProjName)
        {
            // OLE DB binds "?" placeholders by position, so the order of Parameters.Add matters
            // and the names "p1"/"p2" are not used for matching.
            string sql = "select * from pProject where ProjName=?";
            sqlcommand.CommandText = sql;
            sqlcommand.CommandType = CommandType.Text;
            sqlcommand.Parameters.Clear();
            sqlcommand.Parameters.Add("p1", OleDbType.VarWChar, 32).Value = ProjName;
            OleDbDataReader reader = sqlcommand.ExecuteReader();
            // Only the first matching row is read; 0 is returned when none matches, and callers
            // treat 0 as "not found".
            if (reader.HasRows)
            {
                reader.Read();
                int projId = reader.GetInt32(reader.GetOrdinal("ProjIdbw"));
                reader.Close();
                return projId;
            }
            reader.Close();
            return 0;
        }

        public int GetNodeID(int ProjId, string NodeName)
        {
            string sql = "select * from pNode where ProjIdbw=? and NodeName=?";
            sqlcommand.CommandText = sql;
            sqlcommand.CommandType = CommandType.Text;
            sqlcommand.Parameters.Clear();
            sqlcommand.Parameters.Add("p1", OleDbType.Integer, 4).Value = ProjId;
            sqlcommand.Parameters.Add("p2", OleDbType.VarWChar, 32).Value = NodeName;
            OleDbDataReader reader = sqlcommand.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                int nodeId = reader.GetInt32(reader.GetOrdinal("ProjNodeIdbw"));
                reader.Close();
                return nodeId;
            }
            reader.Close();
            return 0;
        }

        /// <summary>
        /// Only existence is tested; no column is read.
        /// </summary>
        public bool IsPortExist(int NodeId, int PortNum)
        {
            string sql = "select * from pComport where ProjNodeIdbw=? and ComportNbr=?";
            sqlcommand.CommandText = sql;
            sqlcommand.CommandType = CommandType.Text;
            sqlcommand.Parameters.Clear();
            sqlcommand.Parameters.Add("p1", OleDbType.Integer, 4).Value = NodeId;
            sqlcommand.Parameters.Add("p2", OleDbType.Integer, 4).Value = PortNum;
            OleDbDataReader reader = sqlcommand.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Close();
                return true;
            }
            reader.Close();
            return false;
        }
    }
}
