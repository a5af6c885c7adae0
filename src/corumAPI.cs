/*
 * Dapper queries against the Corum SQL Server database. testCorum must succeed first: it builds a
 * connection string from the server name, user and password in dispenseDetails, and only an open
 * that works stores it in dispenseDetails.dbConString. Every other query opens a new connection
 * with that stored string. Rows fill corumPatientData and corumScriptData by column alias, and
 * getCustomerData hands a found person to posworksAPI.convertPatientData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace MelvaZo
{
    /// <summary>
    /// Reads people and dispenses from the corum SQL Server database, using the connection string
    /// that testCorum stores; the same calls and shapes as posworksAPI, keyed by PersonID.
    /// </summary>
    public static class corumAPI
    {
        /// <summary>
        /// The aliases dateOfBirth and custPhone match posworksPatientData's property names so
        /// Dapper can fill them. PersonID fills corumPatientData.PersonID, whose setter stores it
        /// in PatientID.
        /// </summary>
        const string personColumns = "SELECT PersonID, FirstName, LastName, Address, Suburb, Postcode, DateOfBirth AS dateOfBirth, Phone AS custPhone FROM dbo.Person";

        /// <summary>
        /// Prefix match on both names, like posworksAPI.getCustomers.
        /// </summary>
        public static List<corumPatientData> getCustomers(string lastName, string firstName)
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                // The trailing % turns each value into a prefix pattern. For example, lastName
                // "Sm" and firstName "" give LIKE 'Sm%' and LIKE '%', so an empty first name
                // matches every first name.
                return db.Query<corumPatientData>(personColumns + " WHERE LastName LIKE @lastName AND FirstName LIKE @firstName", new { lastName = lastName + "%", firstName = firstName + "%" }).ToList();
            }
        }

        public static List<corumPatientData> searchExactCustomer(string lastName, string firstName, string address)
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                // Plain equality on all three columns with no wildcard added, so a partial name or
                // address finds nothing.
                return db.Query<corumPatientData>(personColumns + " WHERE LastName = @lastName AND FirstName = @firstName AND Address = @address", new { lastName, firstName, address }).ToList();
            }
        }

        /// <summary>
        /// The person's dispenses after dateFrom, newest first.
        /// </summary>
        public static List<corumScriptData> getScriptData(string dispenseID, string dateFrom)
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                // CONVERT style 23 returns the date as yyyy-mm-dd text, the same form the posworks
                // and minfos classes give DateDispensed. The other aliases fill zephyrScriptData's
                // members by name. The test is strictly greater than, so a dispense stamped
                // exactly at dateFrom is left out.
                return db.Query<corumScriptData>("SELECT PersonID, DispenseID AS dispenseScriptID, DrugCode AS dispenseItemID, APN AS itemBarcode, ScriptNumber AS scriptNumber, DrugName AS ItemName, CONVERT(char(10), DispensedDate, 23) AS DateDispensed, Quantity AS Qty, Price AS pharmAmount FROM dbo.Dispense WHERE PersonID = @dispenseID AND DispensedDate > @dateFrom ORDER BY DispensedDate DESC", new { dispenseID, dateFrom }).ToList();
            }
        }

        /// <summary>
        /// Opens the Corum database on the saved server; only a successful open stores the
        /// connection string for the other queries.
        /// </summary>
        public static bool testCorum()
        {
            // The catalog is fixed to Corum. Integrated Security=false makes the server check the
            // user and password from the chemist's profile instead of the Windows account.
            string dbConString = $"Data Source={dispenseDetails.dispenseServerCompName};Initial Catalog=Corum;User ID={dispenseDetails.dbUserName};Password={dispenseDetails.dbPass};Integrated Security=false;";
            using (IDbConnection db = new SqlConnection(dbConString))
            {
                try
                {
                    db.Open();
                    // This is set only after Open succeeds, so a failed test leaves any earlier
                    // string in place.
                    dispenseDetails.dbConString = dbConString;
                    return true;
                }
                catch (Exception e)
                {
                    // The logged copy has its password blanked through SqlConnectionStringBuilder,
                    // and false keeps the entry out of the claims service.
                    Utility.LogFile("testCorum:", e.Message, "Api Utility", new SqlConnectionStringBuilder(dbConString) { Password = "" }.ConnectionString, false);
                    return false;
                }
            }
        }

        public static zephyrPatientData getCustomerData(string personID)
        {
            List<corumPatientData> people;
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                people = db.Query<corumPatientData>(personColumns + " WHERE PersonID = @personID", new { personID }).ToList();
            }
            // Returns null when no person has the ID, and with several rows only the first is
            // used. corumPatientData is a posworksPatientData, so posworks' converter accepts it.
            return people.Count == 0 ? null : posworksAPI.convertPatientData(people[0]);
        }
    }
}
