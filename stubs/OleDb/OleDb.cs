// Stands in for Jet OLE DB (System.Data.OleDb, Windows only) for CSUtilities' MSACCESS_OLE_DB
// code: just the members that CSUtilities calls, handing the work to Microsoft.Data.Sqlite. The
// Data Source file is opened as a SQLite database, read and write; a file that is not there fails
// to open, as it does with Jet. The Jet database password is not checked.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString)
            : base(SqliteConnectionString(connectionString))
        {
        }

        private static string SqliteConnectionString(string jetConnectionString)
        {
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder { ConnectionString = jetConnectionString };
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder
            {
                DataSource = (string)jet["Data Source"],
                Mode = SqliteOpenMode.ReadWrite,
                // Each Open reaches the file again, as a new Jet connection does.
                Pooling = false,
            };
            return sqlite.ToString();
        }
    }

    public class OleDbCommand : SqliteCommand
    {
        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText)
            : base(commandText)
        {
        }
    }

    public class OleDbDataAdapter : DbDataAdapter
    {
    }
}
