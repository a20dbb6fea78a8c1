/*
 * Sets CSUtilities' shared connection settings from the command line, rebuilds a two-column
 * payments table, inserts three rows, then reads them back ordered by date and prints each date
 * and amount. Dates are stored as yyyymmdd integers and amounts as whole cents. Both early returns
 * and the normal end call CloseDB before exiting, and the exit code is 1 on any failure and 0
 * otherwise.
 */
using System;
using System.Data;

namespace VeldaTro.Example
{
    /// <summary>
    /// The library's example: stores a few payments through CSUtilities and prints them back.
    /// Usage: Example DBMS [UserName Password [DatabaseName]]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // args[0] is required and must be numeric, or this line throws; the other three
            // arguments fall back to empty strings.
            CSUtilities.DBMS = Convert.ToInt32(args[0]);
            CSUtilities.DatabaseUserName = args.Length > 1 ? args[1] : "";
            CSUtilities.DatabasePassword = args.Length > 2 ? args[2] : "";
            CSUtilities.DatabaseName = args.Length > 3 ? args[3] : "";

            // The table from an earlier run, if any, goes first; on a first run this gives -1.
            CSUtilities.IssueNonQuery("DROP TABLE ExamplePayments");
            CSUtilities.IssueNonQuery("CREATE TABLE ExamplePayments (Paid INT, Amount INT)");
            string[] Inserts =
            {
                "INSERT INTO ExamplePayments (Paid, Amount) VALUES (20240315, 1205)",
                "INSERT INTO ExamplePayments (Paid, Amount) VALUES (20241201, 7)",
                "INSERT INTO ExamplePayments (Paid, Amount) VALUES (20250102, -4550)",
            };
            foreach (string Insert in Inserts)
            {
                // Each insert must report exactly one changed row; anything else, including the -1
                // a failed statement gives, stops the run.
                int RowsChanged = CSUtilities.IssueNonQuery(Insert);
                if (RowsChanged != 1)
                {
                    Console.WriteLine("IssueNonQuery gave " + RowsChanged + " for: " + Insert);
                    CSUtilities.CloseDB();
                    return 1;
                }
            }

            // ORDER BY Paid prints the payments oldest first.
            DataSet Payments = CSUtilities.GetDataSet("Payments", "SELECT Paid, Amount FROM ExamplePayments ORDER BY Paid");
            if (Payments == null)
            {
                Console.WriteLine("GetDataSet gave null");
                CSUtilities.CloseDB();
                return 1;
            }
            foreach (DataRow Row in Payments.Tables[0].Rows)
            {
                // Paid holds a packed date, so 20240315 becomes 15 March 2024, and GetDate packs
                // it back before FormatDate turns it into display text.
                DateTime Paid = CSUtilities.MakeDateFromInt(Convert.ToInt32(Row["Paid"]));
                // Amount is in cents, so 1205 prints as $12.05.
                Console.WriteLine(CSUtilities.FormatDate(CSUtilities.GetDate(Paid).ToString()) + "  "
                    + CSUtilities.FormatNumberToMoney(Convert.ToInt32(Row["Amount"]), true));
            }
            CSUtilities.CloseDB();
            return 0;
        }
    }
}
