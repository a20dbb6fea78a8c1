/*
 * Runs CSUtilities' database layer against every DBMS value from 1 to 5 through the one static
 * connection. Use fills in the connection settings, each test issues statements and checks the
 * results, and each test ends with CloseDB. The tests pin down four behaviours: failures come back
 * as null from GetDataSet and -1 from IssueNonQuery rather than as exceptions, the next call after
 * CloseDB reconnects, RetrieveConnection reopens a connection the caller closed, and CloseDB
 * releases the OLE DB file.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using Xunit;

namespace VeldaTro.Tests
{
    // The connections are static and shared, so these tests run one at a time (one class) and
    // switch DBMS only after CloseDB. stubs/setup.sh makes the data sources and the login.
    public class DatabaseTests
    {
        /// <summary>
        /// Every DBMS gets the same login and database name, except the OLE DB one, which takes a
        /// file path as its database name.
        /// </summary>
        private static void Use(int Dbms, string Password = "elreria_pw")
        {
            CSUtilities.DBMS = Dbms;
            CSUtilities.DatabaseUserName = "elreria";
            CSUtilities.DatabasePassword = Password;
            CSUtilities.DatabaseName = "ElreRia";
            // The file is rewritten empty on every call, so each OLE DB test starts with no
            // tables.
            if (Dbms == CSUtilities.MSACCESS_OLE_DB)
            {
                // The Access file, made here: an empty file opens as an empty database.
                File.WriteAllBytes(JetFile, new byte[0]);
                CSUtilities.DatabaseName = JetFile;
            }
        }

        /// <summary>
        /// One fixed path under the temp folder, shared by every test that uses OLE DB.
        /// </summary>
        private static readonly string JetFile = Path.Combine(Path.GetTempPath(), "CSUtilitiesTests.mdb");

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        public void QueriesAndNonQueriesRunThroughTheProvider(int Dbms)
        {
            Use(Dbms);
            // IF EXISTS keeps the first run from failing, though the result is not checked either
            // way.
            CSUtilities.IssueNonQuery("DROP TABLE IF EXISTS TestPayments");
            CSUtilities.IssueNonQuery("CREATE TABLE TestPayments (Paid INT, Amount INT)");
            Assert.Equal(1, CSUtilities.IssueNonQuery("INSERT INTO TestPayments (Paid, Amount) VALUES (20240315, 1205)"));
            Assert.Equal(1, CSUtilities.IssueNonQuery("INSERT INTO TestPayments (Paid, Amount) VALUES (20241201, 7)"));
            // The update touches both rows, so it reports 2, and the 7 inserted above becomes the
            // 8 checked below.
            Assert.Equal(2, CSUtilities.IssueNonQuery("UPDATE TestPayments SET Amount = Amount + 1"));

            DataTable Rows = CSUtilities.GetDataSet("test", "SELECT Paid, Amount FROM TestPayments ORDER BY Paid").Tables[0];
            Assert.Equal(2, Rows.Rows.Count);
            Assert.Equal(20240315, Convert.ToInt32(Rows.Rows[0]["Paid"]));
            Assert.Equal(8, Convert.ToInt32(Rows.Rows[1]["Amount"]));

            // A bad query gives null and a bad statement gives -1, and neither throws.
            Assert.Null(CSUtilities.GetDataSet("test", "SELECT Nothing FROM NoSuchTable"));
            Assert.Equal(-1, CSUtilities.IssueNonQuery("DELETE FROM NoSuchTable"));

            CSUtilities.CloseDB();
            // After CloseDB the next call must connect again by itself, and the rows written
            // before are still there.
            Assert.Equal(2, CSUtilities.GetDataSet("test", "SELECT Paid FROM TestPayments").Tables[0].Rows.Count);
            CSUtilities.CloseDB();
        }

        [Fact]
        public void AWrongPasswordOnElreRiaSqlGivesNull()
        {
            // A refused login is reported the same way as a bad query: GetDataSet gives null.
            Use(CSUtilities.MSSQL, "wrong");
            Assert.Null(CSUtilities.GetDataSet("test", "SELECT 1"));
            CSUtilities.CloseDB();
        }

        [Fact]
        public void RetrieveConnectionReopensAConnectionTheCallerClosed()
        {
            Use(CSUtilities.MSACCESS);
            // This closes the connection CSUtilities holds, so the next call has to hand back a
            // reopened one.
            CSUtilities.RetrieveConnection().Close();
            OdbcConnection Connection = CSUtilities.RetrieveConnection();
            Assert.Equal(ConnectionState.Open, Connection.State);
            using (OdbcCommand Command = new OdbcCommand("SELECT 7", Connection))
            {
                // SELECT 7 shows the reopened connection actually runs commands.
                Assert.Equal(7, Convert.ToInt32(Command.ExecuteScalar()));
            }
            CSUtilities.CloseDB();
        }

        [Fact]
        public void CloseDBClosesTheOleDbConnection()
        {
            Use(CSUtilities.MSACCESS_OLE_DB);
            Assert.NotNull(CSUtilities.GetDataSet("test", "SELECT 1"));
            CSUtilities.CloseDB();
            // A connection left open would still answer from the removed file.
            File.Delete(JetFile);
            // The stub opens the file read-write without creating it, so once the file is gone a
            // fresh connection fails and GetDataSet gives null.
            Assert.Null(CSUtilities.GetDataSet("test", "SELECT 1"));
            CSUtilities.CloseDB();
        }
    }
}
