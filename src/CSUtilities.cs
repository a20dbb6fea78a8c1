/*
 * Provides static helpers that convert dates and times between DateTime values, packed YYYYMMDD
 * and HHMMSS integers and display strings, that format money and decimal text, and that run SQL
 * through one shared database connection. The database side keeps all of its state in static
 * fields. The DBMS code and credentials are set through write-only properties. GetDataSet,
 * IssueNonQuery or RetrieveConnection then call MakeConnection on first use to open a connection
 * of the selected kind. That connection is reused until CloseDB disposes it. Because nothing is
 * per instance, every caller in the process shares one connection and one set of command and
 * adapter objects.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Text;

namespace VeldaTro
{
    /// <summary>
    /// The private constructor allows no instances, so every member is reached through the class
    /// name and works on the same static fields.
    /// </summary>
    public class CSUtilities

    {
        #region class static variables
        /// <summary>
        /// The SqlClient trio serves the MSSQL_SQL_CONNECTION code; the connection lives until
        /// CloseDB, while the command and adapter are replaced on each call.
        /// </summary>
        private static SqlConnection _SQLConnection = null;
        private static SqlDataAdapter _SQLDataAdapter = null;
        private static SqlCommand _SQLCommand = null;
        /// <summary>
        /// The OLE DB trio serves the MSACCESS_OLE_DB code, with the same lifetimes as the
        /// SqlClient fields above.
        /// </summary>
        private static OleDbConnection _OleDbConnection = null;
        private static OleDbDataAdapter _OleDbDataAdapter = null;
        private static OleDbCommand _OleDbCommand = null;
        /// <summary>
        /// The ODBC trio serves MSACCESS, MySQL, MSSQL and any unrecognised code; the adapter and
        /// IssueNonQuery's command are created once and reused until CloseDB nulls them.
        /// </summary>
        private static OdbcConnection m_ODBCConnection = null;
        private static OdbcDataAdapter m_ODBCAdapt = null;
        private static OdbcCommand m_SQLStatement = null;
        /// <summary>
        /// Codes assigned to DBMS select the driver: 1, 2 and 3 go through ODBC, 4 through
        /// SqlClient and 5 through OLE DB. These are mutable static fields, so every comparison
        /// uses their current values.
        /// </summary>
        public static int MSACCESS = 1;
        public static int MySQL = 2;
        public static int MSSQL = 3;
        public static int MSSQL_SQL_CONNECTION = 4;
        public static int MSACCESS_OLE_DB = 5;


        /// <summary>
        /// Plan start and end dates held as plain ints through StartDate and EndDate, with no
        /// validation; nothing else in this class reads them.
        /// </summary>
        private static int m_PlanStartDate = 0;
        private static int m_PlanEndDate = 0;
        /// <summary>
        /// Name and credentials can only be written; MakeConnection reads them when it builds a
        /// connection string, so they must be set before the first query, and changes take effect
        /// only after CloseDB drops the open connection.
        /// </summary>
        private static string _DatabaseUserName;
        private static string _DatabasePassword;
        private static string _DatabaseName;
        /// <summary>
        /// The default 0 matches no code, so MakeConnection takes its final ODBC branch, while
        /// GetDataSet returns an empty DataSet and IssueNonQuery returns -1.
        /// </summary>
        private static int _DBMS;

        public static string DatabaseUserName
        {
            set { _DatabaseUserName = value; }
        }

        public static string DatabasePassword
        {
            set { _DatabasePassword = value; }
        }

        public static string DatabaseName
        {
            set { _DatabaseName = value; }
        }

        public static int DBMS
        {
            set { _DBMS = value; }
        }
        #endregion

        private CSUtilities()
        {
        }

        public static int StartDate
        {
            get { return m_PlanStartDate; }
            set { m_PlanStartDate = value; }
        }

        public static int EndDate
        {
            get { return m_PlanEndDate; }
            set { m_PlanEndDate = value; }
        }


        /// <summary>
        /// Expects eight characters in YYYYMMDD order; any other length returns the zero
        /// placeholder instead of throwing. Non-digit text, or an impossible combination such as
        /// month 13, still throws from Convert or the DateTime constructor, because nothing here
        /// catches.
        /// </summary>
        public static string FormatDate(string InDate)
        {
            DateTime NewDateTime;
            string DayOfMonth;
            string Month;
            string Year;
            string ReturnDate;
            if (InDate.Length != 8)
            {
                return "00/00/0000";
            }

            // Substring takes (start, length), so after the four-digit year the month is
            // characters 4 and 5 and the day characters 6 and 7.
            Month = InDate.Substring(4, 2);
            DayOfMonth = InDate.Substring(6, 2);
            Year = InDate.Substring(0, 4);
            NewDateTime = new DateTime(Convert.ToInt32(Year), Convert.ToInt32(Month), Convert.ToInt32(DayOfMonth));

            // {0:d} uses the current culture's short date pattern, so the order and separators of
            // the result depend on the machine's regional settings.
            ReturnDate = String.Format("{0:d}", NewDateTime);
            return (ReturnDate);
        }

        /// <summary>
        /// Reads HHMMSS text from the right. The last two characters are the seconds, the two
        /// before them the minutes, and whatever remains is the hour. So "93005" gives "9:30:05 AM"
        /// and "143005" gives "2:30:05 PM". Minutes and seconds keep their leading zeros, but the
        /// hour is not padded.
        /// </summary>
        public static string FormatTime(string InTime)
        {
            int StrLen = InTime.Length;

            if (StrLen < 5)
            {
                return ("00:00:00");
            }

            string AMPM;
            string Seconds = InTime.Substring((StrLen - 2), 2);
            string Minutes = InTime.Substring((StrLen - 4), 2);
            // int.Parse throws on a non-numeric hour part, and there is no catch in this method.
            int Hours = int.Parse(InTime.Substring(0, StrLen - 4));
            String ReturnValue;

            if (Hours >= 12)
            {
                // Converts to a 12-hour clock: 12 stays 12 PM and 14 becomes 2 PM, while hour 0
                // becomes 12 AM below.
                if (Hours > 12) Hours = Hours - 12;
                AMPM = "PM";
            }
            else
            {
                if (Hours == 0) Hours = 12;
                AMPM = "AM";
            }

            ReturnValue = String.Concat(Hours, ":", Minutes, ":", Seconds, " ", AMPM);
            return ReturnValue;
        }

        // Gets the time as an int - rounded to seconds
        public static int GetTime(DateTime InTime)
        {
            int OutTime = 1; // If we fail, return this
            try
            {
                int Hour = InTime.Hour;
                int Minute = InTime.Minute;
                int Second = InTime.Second;
                OutTime = Hour * 10000 + Minute * 100 + Second;
            }
            catch
            {
            }
            return OutTime;
        }

        // Gets the date as an int value
        public static int GetDate(DateTime InDate)
        {
            int DayOfMonth;
            int Month;
            int Year;
            Month = InDate.Month;
            DayOfMonth = InDate.Day;
            Year = InDate.Year;
            Year = Year * 10000;
            Month = Month * 100;

            return (Year + Month + DayOfMonth);
        }

        /// <summary>
        /// Reverses GetDate by division: InDate/10000 is the year, and the remainder split by 100
        /// gives the month and day. Values at or below 18000000 return the current date and time;
        /// this covers zero and any year before 1800. Unlike a valid value, which yields midnight,
        /// that fallback keeps the time of day.
        /// </summary>
        public static DateTime MakeDateFromInt(int InDate)
        {
            if (InDate <= 18000000) return DateTime.Now;

            int TempValue = InDate;
            int Year = InDate / 10000;
            TempValue = InDate % 10000;
            int Month = TempValue / 100;
            int DayOfMonth = TempValue % 100;
            DateTime ReturnDate;
            try
            {
                ReturnDate = new DateTime(Year, Month, DayOfMonth);
            }
            catch
            {
                // If the date is bad just send back the current date
                ReturnDate = DateTime.Now;
            }
            return (ReturnDate);
        }

        // Gets the year and month as an int YYYYMM00
        public static int GetYearMonth(DateTime InDate)
        {
            int Month;
            int Year;

            Month = InDate.Month;
            Year = InDate.Year;
            Year = Year * 10000;
            Month = Month * 100;

            return (Year + Month);
        }

        // Gets the next year and month as an int YYYYMM00
        public static int GetNextYearMonth(DateTime InDate)
        {
            int Month;
            int Year;

            Month = InDate.Month;
            Year = InDate.Year;

            Month = Month + 1;
            if (Month > 12)
            {
                Year++;
                Month = 1;
            }
            Year = Year * 10000;
            Month = Month * 100;

            return (Year + Month);
        }

        // Gets the date as an int value
        public static int GetBirthDayCutOff(int Age)
        {
            int TestDate;
            int UseAge;
            DateTime TempDate = DateTime.Now;

            TestDate = GetDate(TempDate);
            UseAge = Age * 10000;

            return (TestDate - UseAge);
        }

        // Gets a stream of a image
        public static System.IO.Stream GetStream(object f, string IconName)
        {
            System.Reflection.Assembly assembly = f.GetType().Module.Assembly;
            System.IO.Stream strm = assembly.GetManifestResourceStream(f.GetType(), IconName);
            return strm;
        }

        // Make Connection to database
        private static bool MakeConnection()
        {
            try
            {
                string ConnectionString;
                if (_DBMS == MSSQL_SQL_CONNECTION)
                {
                    ConnectionString = "Server=";
                    ConnectionString += ";Database=";
                    ConnectionString += _DatabaseName;
                    ConnectionString += ";User ID=";
                    ConnectionString += _DatabaseUserName;
                    ConnectionString += ";Password=";
                    ConnectionString += _DatabasePassword;
                    _SQLConnection = new SqlConnection(ConnectionString);
                    _SQLConnection.Open();
                }
                else if (_DBMS == MSACCESS)
                {
                    // For MSACCESS the database comes from a fixed data source name, so
                    // DatabaseName is not used here.
                    ConnectionString = "DSN=ElreRia;UID=" + _DatabaseUserName + ";PWD=" + _DatabasePassword;

                    m_ODBCConnection = new OdbcConnection(ConnectionString);
                    m_ODBCConnection.Open();
                    if (m_ODBCAdapt == null)
                    {
                        m_ODBCAdapt = new OdbcDataAdapter();
                    }
                }
                else if (_DBMS == MSACCESS_OLE_DB)
                {
                    // For OLE DB, DatabaseName is the file path given to the provider, and only
                    // the database password is passed; the user name is not used.
                    ConnectionString = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=";
                    ConnectionString += _DatabaseName;
                    ConnectionString += ";Jet OLEDB:Database Password=";
                    ConnectionString += _DatabasePassword;
                    ConnectionString += ";";
                    _OleDbConnection = new OleDbConnection(ConnectionString);
                    _OleDbConnection.Open();
                }
                else
                {
                    // Reached for MySQL, MSSQL and any unrecognised code, including the default 0,
                    // through a second fixed data source name.
                    ConnectionString = "DSN=ElreRia_SQL;UID=" + _DatabaseUserName + ";PWD=" + _DatabasePassword;

                    m_ODBCConnection = new OdbcConnection(ConnectionString);
                    m_ODBCConnection.Open();
                    if (m_ODBCAdapt == null)
                    {
                        m_ODBCAdapt = new OdbcDataAdapter();
                    }
                }
            }
            catch (Exception)
            {
                // Clearing every connection field, not only the one this branch set, means a
                // failed attempt leaves no connection of any kind for later calls until one
                // succeeds.
                m_ODBCConnection = null;
                _SQLConnection = null;
                _OleDbConnection = null;
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Hands out the shared ODBC connection to callers that run their own commands, creating it
        /// on first use through MakeConnection.
        /// </summary>
        public static OdbcConnection RetrieveConnection()
        {

            // Only the ODBC connection is returned; with SQL Server or OLE DB selected this may be
            // null.
            // A connection that was made earlier and later closed is reopened before being handed
            // out.
            if (m_ODBCConnection != null && m_ODBCConnection.State == System.Data.ConnectionState.Closed)
            {
                // This Open is outside any try, so a failure to reopen propagates to the caller.
                m_ODBCConnection.Open();
            }
            if (m_ODBCConnection != null)
            {
                return (m_ODBCConnection);
            }
            // MakeConnection catches its own failures and nulls the field, so a null return is how
            // the caller learns that connecting failed.
            try
            {
                MakeConnection();
            }
            catch
            {
                m_ODBCConnection = null;
            }
            return (m_ODBCConnection);
        }

        // Retreive a dataset from the database
        // *************************************
        public static DataSet GetDataSet(string DataSetName, string SQLQuery)
        {
            OdbcCommand SQLCommand = null;
            // The static command fields are reset so that the finally block disposes only commands
            // this call creates, not ones left by an earlier IssueNonQuery.
            _SQLCommand = null;
            _OleDbCommand = null;

            if (_DBMS == MSSQL_SQL_CONNECTION)
            {
                if (_SQLConnection == null)
                {
                    MakeConnection();
                    if (_SQLConnection == null)
                    {
                        return null;
                    }
                }
                _SQLCommand = new SqlCommand();
            }
            else
                if (_DBMS == MSSQL || _DBMS == MySQL || _DBMS == MSACCESS)
                {
                    if (m_ODBCConnection == null)
                    {
                        MakeConnection();
                        if (m_ODBCConnection == null)
                        {
                            return null;
                        }
                    }

                    SQLCommand = new OdbcCommand();
                }
                else if (_DBMS == MSACCESS_OLE_DB)
                {
                    if (_OleDbConnection == null)
                    {
                        MakeConnection();
                        if (_OleDbConnection == null)
                        {
                            return null;
                        }
                    }
                    _OleDbCommand = new OleDbCommand();
                }
            // Any other unrecognised code creates no command, so the fill below is skipped and an
            // empty DataSet is returned.
            DataSet DataSetReturn = null;
            try
            {
                // A null name uses the parameterless constructor, which gives the DataSet its
                // default name.
                if (DataSetName == null)
                {
                    DataSetReturn = new DataSet();
                }
                else
                {
                    DataSetReturn = new DataSet(DataSetName);
                }

                if (_DBMS == MSSQL_SQL_CONNECTION)
                {
                    _SQLCommand.CommandText = SQLQuery;
                    _SQLCommand.Connection = _SQLConnection;
                    _SQLDataAdapter = new SqlDataAdapter();
                    _SQLDataAdapter.SelectCommand = _SQLCommand;
                    _SQLDataAdapter.Fill(DataSetReturn);
                }
                else
                    if (_DBMS == MSSQL || _DBMS == MySQL || _DBMS == MSACCESS)
                    {
                        SQLCommand.CommandText = SQLQuery;
                        SQLCommand.Connection = m_ODBCConnection;
                        // Reopens the ODBC connection if it was closed after being made, because
                        // the shared adapter needs it to run the query.
                        if (m_ODBCConnection.State == System.Data.ConnectionState.Closed)
                        {
                            SQLCommand.Connection.Open();
                        }
                        // The adapter is the shared one made in MakeConnection; only its
                        // SelectCommand is replaced on each call.
                        m_ODBCAdapt.SelectCommand = SQLCommand;
                        m_ODBCAdapt.Fill(DataSetReturn);

                    }
                    else
                        if (_DBMS == MSACCESS_OLE_DB)
                        {
                            _OleDbCommand.CommandText = SQLQuery;
                            _OleDbCommand.Connection = _OleDbConnection;
                            _OleDbDataAdapter = new OleDbDataAdapter();
                            _OleDbDataAdapter.SelectCommand = _OleDbCommand;
                            _OleDbDataAdapter.Fill(DataSetReturn);
                        }
            }
            catch (Exception err)
            {
                // Any query failure returns null rather than throwing; the cause is written to
                // standard error unless the DataSet is named "test".
                if (DataSetName != null && DataSetName.CompareTo("test") != 0)
                {
                    String Msg = "Error running query " + DataSetName + "\n" + err.Message;
                    Console.Error.WriteLine(Msg);
                }
                DataSetReturn = null;
            }
            finally
            {
                // Only the commands are disposed; the connection stays open in its static field
                // for the next call.
                if (SQLCommand != null) SQLCommand.Dispose();
                if (_SQLCommand != null) _SQLCommand.Dispose();
                if (_OleDbCommand != null) _OleDbCommand.Dispose();
            }
            return (DataSetReturn);
        }

        // Issue Non Query
        // Returns the rows changed - returns -1 for an error
        // **************************
        public static int IssueNonQuery(string NonQuery)
        {
            int RowsReturned = -1;

            try
            {

                if (_DBMS == MSSQL_SQL_CONNECTION)
                {
                    if (_SQLConnection == null)
                    {
                        MakeConnection();
                        if (_SQLConnection == null) return (-1);
                    }
                    _SQLCommand = new SqlCommand(NonQuery);
                    _SQLCommand.Connection = _SQLConnection;
                    RowsReturned = _SQLCommand.ExecuteNonQuery();
                }
                else
                    if (_DBMS == MSSQL || _DBMS == MySQL || _DBMS == MSACCESS)
                    {
                        if (m_ODBCConnection == null)
                        {
                            MakeConnection();
                            if (m_ODBCConnection == null)
                            {
                                return (-1);
                            }
                        }

                        if (m_ODBCConnection.State == System.Data.ConnectionState.Closed)
                        {
                            m_ODBCConnection.Open();
                        }

                        // The ODBC command is created once and then only its text changes. CloseDB
                        // disposes and nulls it together with the connection, so after a reconnect
                        // a fresh command is bound to the new connection.
                        if (m_SQLStatement == null)
                        {
                            m_SQLStatement = m_ODBCConnection.CreateCommand();
                        }

                        m_SQLStatement.CommandText = NonQuery;
                        RowsReturned = m_SQLStatement.ExecuteNonQuery();

                    }
                    else if (_DBMS == MSACCESS_OLE_DB)
                    {
                        if (_OleDbConnection == null)
                        {
                            MakeConnection();
                            if (_OleDbConnection == null) return (-1);
                        }
                        _OleDbCommand = new OleDbCommand(NonQuery);
                        _OleDbCommand.Connection = _OleDbConnection;
                        RowsReturned = _OleDbCommand.ExecuteNonQuery();
                    }
            }
            catch (Exception)
            {
                RowsReturned = -1;
            }
            finally
            {
            }

            return (RowsReturned);
        }

        // Formats a number to a xxx.yy format for money
        // *********************************************
        public static String FormatNumberToMoney(int Money, bool IncludeDollarSign)
        {
            String returnValue = "0.00";
            String decimals = "00";
            String wholenums = "00";
            int tempvalue = 0;
            if (Money == 0)
            {
                if (IncludeDollarSign)
                {
                    returnValue = "$" + returnValue;
                }
                return returnValue;
            }
            bool Negative = false;
            if (Money < 0)
            {
                // The sign is removed here and added back as a leading "-" at the end, so -1205
                // gives "-12.05" and, with the dollar sign, "-$12.05".
                Money *= -1;
                Negative = true;
            }
            tempvalue = Money % 100;
            if (tempvalue == 0)
            {
                decimals = ".00";
            }
            else if (tempvalue < 10)
            {
                decimals = ".0" + tempvalue;
            }
            else
            {
                // Money % 100 equals tempvalue here, which already has two digits because values
                // below 10 were handled above.
                decimals = "." + (Money % 100);
            }
            Money = Money / 100;
            wholenums = Money.ToString();
            returnValue = wholenums + decimals;

            if (IncludeDollarSign)
            {
                returnValue = "$" + returnValue;
            }
            if (Negative)
            {
                returnValue = "-" + returnValue;
            }
            return (returnValue);
        }

        /**
         * Removes formatting from a string
         * 
         * @Set string (with formatting)
         * @Get string (without formatting
         * 
         */
        public static String RemoveFormatting(String StringIn)
        {
            char Ch = '0';
            StringBuilder sb = new StringBuilder(StringIn.Length);
            for (int z = StringIn.Length, i = 0; i < z; i++)
            {
                Ch = StringIn[i];
                if (Ch >= '0' && Ch <= '9')
                {
                    sb.Append(Ch);
                }
            }
            if (sb == null ||
                sb.Length <= 0)
                sb.Append(" ");

            return (sb.ToString());
        }

        /// <summary>
        /// Closes and drops the shared ODBC, SqlClient and OLE DB connections; the next call
        /// reconnects.
        /// </summary>
        public static void CloseDB()
        {
            // StartDate, EndDate, the DBMS code and the credentials are left as they are, so the
            // next query reconnects with the same settings. Commands and adapters are disposed
            // before the connection they use.
            if (m_SQLStatement != null)
            {
                m_SQLStatement.Dispose();
                m_SQLStatement = null;
            }

            if (m_ODBCAdapt != null)
            {
                m_ODBCAdapt.Dispose();
                m_ODBCAdapt = null;
            }

            if (m_ODBCConnection != null)
            {
                m_ODBCConnection.Close();
                m_ODBCConnection.Dispose();
                m_ODBCConnection = null;
            }

            if (_SQLConnection != null)
            {

                _SQLConnection.Close();
                _SQLConnection.Dispose();
                _SQLConnection = null;
            }

            if (_OleDbConnection != null)
            {
                _OleDbConnection.Close();
                _OleDbConnection.Dispose();
                _OleDbConnection = null;
            }
        }

        /// <summary>
        /// Inserts a point before the last two characters without checking that they are digits. So
        /// "123450" gives "1234.50", "50" gives ".50" with no leading zero, "5" gives ".05" and an
        /// empty string gives "0.00". A null input throws.
        /// </summary>
        public static String FormatCurrency(String StringIn)
        {
            String TempString = StringIn;
            String TempString2 = StringIn;

            if (TempString.Length > 2)
            {
                TempString2 = TempString.Substring(0, (TempString.Length - 2));
                TempString2 += ".";
                TempString2 += TempString.Substring((TempString.Length - 2), 2);
            }
            else
            {
                if (TempString.Length == 2)
                {
                    TempString2 = "." + TempString;
                }
                else
                {
                    if (TempString.Length == 1)
                    {
                        TempString2 = ".0" + TempString;
                    }
                    else
                    {
                        TempString2 = "0.00";
                    }
                }
            }

            return (TempString2);
        }

        /// <summary>
        /// Pads text to at least two digits after the point: "12" and "12." both give "12.00", and
        /// "12.5" gives "12.50". Two or more decimals are left alone, never rounded or trimmed. A
        /// later point is not counted, but characters after it are, so "1.2.3" stays unchanged.
        /// </summary>
        public static String fixDecimalsText(String text)
        {
            Char character;
            bool foundPeriod = false;
            int decimalcount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                character = text[i];
                if (character == '.')
                {
                    foundPeriod = true;
                }
                else if (foundPeriod)
                {
                    decimalcount++;
                }
            }
            if (!foundPeriod)
            {
                text += ".00";
            }
            else if (decimalcount == 0)
            {
                text += "00";
            }
            else if (decimalcount == 1)
            {
                text += "0";
            }
            return text;
        }

        /// <summary>
        /// Same scan as fixDecimalsText but pads to three decimal places: "5" gives "5.000" and
        /// "5.25" gives "5.250". Three or more decimals are left unchanged.
        /// </summary>
        public static String fixPercentageText(String text)
        {
            Char character;
            bool foundPeriod = false;
            int decimalcount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                character = text[i];
                if (character == '.')
                {
                    foundPeriod = true;
                }
                else if (foundPeriod)
                {
                    decimalcount++;
                }
            }
            if (!foundPeriod)
            {
                text += ".000";
            }
            else if (decimalcount == 0)
            {
                text += "000";
            }
            else if (decimalcount == 1)
            {
                text += "00";
            }
            else if (decimalcount == 2)
            {
                text += "0";
            }
            return text;
        }

    }
}
