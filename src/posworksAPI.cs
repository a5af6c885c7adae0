/*
 * Reads patients and scripts from SQL Server with Dapper and maps patients to zephyrPatientData.
 * testPosworks builds a connection string for either a named-pipe or an instance-name connection
 * and, once that connection opens, stores it in dispenseDetails.dbConString. Every query method
 * connects with whatever string is stored there, opening and disposing one connection per call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using System.Linq;
using System.Security;
using System.Net.Http;
namespace MelvaZo
{
    public static class posworksAPI
    {
        /// <summary>
        /// Prefix search: each name gets a trailing %, so "Sm" matches Smith, and an empty first
        /// name matches any non-null first name. A % or _ in the input also acts as a wildcard.
        /// </summary>
        public static List<posworksPatientData> getCustomers(string lastName, string firstName)//Api
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                return db.Query<posworksPatientData>("SELECT * FROM zephyr.Patient WHERE LastName LIKE @lastName AND FirstName LIKE @firstName", new { lastName = lastName + "%", firstName = firstName + "%" }).ToList();

            }
        }
        /// <summary>
        /// Requires exact equality on all three columns, with no wildcards.
        /// </summary>
        public static List<posworksPatientData> searchExactCustomer(string lastName, string firstName, string address)
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                return db.Query<posworksPatientData>("SELECT * FROM zephyr.Patient WHERE LastName = @lastName AND FirstName = @firstName AND Address = @address", new { lastName, firstName, address }).ToList();

            }
        }

        /// <summary>
        /// Returns only scripts dispensed strictly after dateFrom, newest first.
        /// </summary>
        public static List<posworksScriptData> getScriptData(string dispenseID, string dateFrom)//API
        {
            using (IDbConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                return db.Query<posworksScriptData>("SELECT * FROM zephyr.Script WHERE PatientID = @dispenseID AND DispensedDate > @dateFrom order by DispensedDate desc", new { dispenseID, dateFrom }).ToList();

            }
        }
        /// <summary>
        /// Stores the string only after Open succeeds, so a failed test keeps the previous
        /// dbConString. The logged copy has its password cleared through
        /// SqlConnectionStringBuilder.
        /// </summary>
        public static bool testPosworks(bool namedPipes) //Api
        {
            string dbConString = "";
            if (namedPipes)
            {
                dbConString = $"Data Source= np:\\\\{dispenseDetails.dispenseServerCompName}\\pipe\\MSSQL$POSWORKS\\sql\\query;Initial Catalog=Integrations;User ID ={dispenseDetails.dbUserName};Password={dispenseDetails.dbPass};Integrated Security=false;";
            }
            else
            {
                dbConString = $"Data Source= {dispenseDetails.dispenseServerCompName}\\POSWORKS;Initial Catalog=Integrations;User ID ={dispenseDetails.dbUserName};Password={dispenseDetails.dbPass};Integrated Security=false;";
            }


            using (IDbConnection db = new SqlConnection(dbConString))
            {
                try
                {
                   
                    db.Open();                 
                    dispenseDetails.dbConString = dbConString;
                    return true;
                }
                catch (Exception e)
                {
                    Utility.LogFile("testPosworks:",e.Message, "Api Utility", new SqlConnectionStringBuilder(dbConString) { Password = "" }.ConnectionString, false);
                    return false;
                }
            }

        }
        public static zephyrPatientData getCustomerData(string posworksID)//API
        {
            List<posworksPatientData> customers;
            using (SqlConnection db = new SqlConnection(dispenseDetails.dbConString))
            {
                customers = db.Query<posworksPatientData>("SELECT * FROM zephyr.Patient WHERE PatientID = @posworksID", new { posworksID }).ToList();


            }
            // Null if no patient has this ID, as the other dispense APIs give.
            return customers.Count == 0 ? null : convertPatientData(customers[0]);
        }
        /// <summary>
        /// dateOfBirth is copied as is and can stay null, while the other text fields fall back to
        /// empty strings.
        /// </summary>
        public static zephyrPatientData convertPatientData(posworksPatientData patientData)
        {
            return new zephyrPatientData
            {
                FirstName = patientData.FirstName ?? "",
                LastName = patientData.LastName ?? "",
                Address = patientData.Address ?? "",
                dispenseID = patientData.PatientID.ToString(),
                dateOfBirth = patientData.dateOfBirth,
                SuburbName = patientData.Suburb ?? "",
                Postcode = patientData.Postcode ?? "",
                custPhone = patientData.custPhone ?? ""

            };
        }
    }
}
