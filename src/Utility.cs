using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using DeviceId;
using Newtonsoft.Json;
using RestSharp;

namespace MelvaZo
{
    /// <summary>
    /// Calls to the claims service and the helpers the windows and API classes share. What needs a
    /// window sits in UtilityWindows.cs.
    /// </summary>
    public static partial class Utility
    {
        static readonly object logLock = new object();

        /// <summary>
        /// Sends a request to the claims service at the address in the settings file: the URL is
        /// endpoint + parameter, the body goes as JSON, and an authorised call carries the API key.
        /// Returns the reply's body; a 404 comes back as "Not Found".
        /// </summary>
        public static string callZephyrAPI(Method method, string endpoint, bool authorised = true, string parameter = "", string body = "", string deviceInfo = "")
        {
            var client = new RestClient(zephyrSettings.zephyrURL);
            var request = new RestRequest(endpoint + parameter, method);
            if (authorised)
                request.AddHeader("Authorization", "Bearer " + zephyrSettings.thisAPIKey);
            if (!string.IsNullOrEmpty(deviceInfo))
                request.AddHeader("deviceInfo", deviceInfo);
            if (!string.IsNullOrEmpty(body))
                request.AddStringBody(body, DataFormat.Json);
            var response = client.ExecuteAsync(request).Result;
            if (response.StatusCode == HttpStatusCode.NotFound)
                return "Not Found";
            return response.Content;
        }

        /// <summary>
        /// This machine's details, sent with the sign-in.
        /// </summary>
        public static string getDeviceInfo()
        {
            return JsonConvert.SerializeObject(new
            {
                deviceID = new DeviceIdBuilder().AddMachineName().AddOsVersion().AddUserName().ToString(),
                machineName = Environment.MachineName,
                osVersion = Environment.OSVersion.VersionString
            });
        }

        /// <summary>
        /// Fills dispenseDetails and the pharmacy's details from the chemist's profile.
        /// </summary>
        public static void getProfileData()
        {
            ZephyrProfileResponse profile = JsonConvert.DeserializeObject<ZephyrProfileResponse>(callZephyrAPI(Method.Get, "chemists/getChemistProfile/"));
            dispenseDetails.dispenseServerCompName = profile.ServerName;
            dispenseDetails.zStoreKey = profile.zStoreKey;
            dispenseDetails.dispenseType = profile.dispenseType;
            dispenseDetails.dbUserName = profile.dbUserName;
            dispenseDetails.dbPass = profile.dbPass;
            dispenseDetails.dbTestPass = profile.dbTestPass;
            zephyrSettings.infoData = profile.infoData;
            zephyrSettings.pharmacyShortCode = profile.ChemShortCode;
        }

        /// <summary>
        /// Appends a dated entry to LocalApplicationData\MelvaZo\ErrorLog.txt and, unless sendToZephyr
        /// is false, to the claims service's error log. Never throws.
        /// </summary>
        public static void LogFile(string message, string detail, string source, string extra, bool sendToZephyr = true)
        {
            try
            {
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelvaZo", "ErrorLog.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                lock (logLock)
                {
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + message + " | " + detail + " | " + source + " | " + extra + Environment.NewLine);
                }
                if (sendToZephyr)
                {
                    callZephyrAPI(Method.Post, "errors/logError/", true, "", JsonConvert.SerializeObject(new { message, detail, source, extra }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends the dispense system's name, address, phone and date of birth of a linked patient,
        /// found by its dispenseID, to the claims service. A null patient gives false.
        /// </summary>
        public static bool updateCustomerInfoOnly(zephyrPatientData patient)
        {
            if (patient == null)
                return false;
            zephyrPatientData info = new zephyrPatientData
            {
                dispenseID = patient.dispenseID,
                FirstName = patient.FirstName,
                LastName = patient.LastName,
                Address = patient.Address,
                SuburbName = patient.SuburbName,
                Postcode = patient.Postcode,
                custPhone = patient.custPhone,
                dateOfBirth = patient.dateOfBirth
            };
            string response = callZephyrAPI(Method.Post, "customers/updateCustomerInfo/", true, "", JsonConvert.SerializeObject(info));
            return JsonConvert.DeserializeObject<zephyrResponseDataList>(response).Result;
        }

        /// <summary>
        /// Creates a claims patient from dispense details; returns the new ID, or 0 on failure.
        /// </summary>
        public static int addPatientToZephyr(zephyrPatientData patient)
        {
            try
            {
                string response = callZephyrAPI(Method.Post, "customers/addCustomer/", true, "", JsonConvert.SerializeObject(patient));
                zephyrResponseDataList result = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);
                return result.Result ? result.newID : 0;
            }
            catch (Exception e)
            {
                LogFile(e.Message, "", "addPatientToZephyr", "", false);
                return 0;
            }
        }

        /// <summary>
        /// The claims patients that scripts can be imported for: active and linked to the dispense
        /// system.
        /// </summary>
        public static List<zephyrPatientData> checkPatientList()
        {
            string response = callZephyrAPI(Method.Get, "lists/getZephyrPatientList/");
            return JsonConvert.DeserializeObject<zephyrResponseDataList>(response).patients
                .Where(p => p.activeClaim && p.archive == 0 && !string.IsNullOrEmpty(p.dispenseID)).ToList();
        }

        /// <summary>
        /// ISO 8601 date-time in UTC, for example 2026-06-01T00:00:00Z.
        /// </summary>
        public static string convertDateToUTCString(DateTime date)
        {
            return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The batch code's suffix, for example 2612181430 for 18 Dec 2026 14:30.
        /// </summary>
        public static string convertDateBatchCode(DateTime date)
        {
            return date.ToString("yyMMddHHmm", CultureInfo.InvariantCulture);
        }

        public static string convertDateToMysqlString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date typed as dd/mm/yy (or dd/mm/yyyy) as yyyy-MM-dd; "" when it is no such date.
        /// </summary>
        public static string convertToMysqlStringFromString(string date)
        {
            DateTime parsed;
            if (DateTime.TryParseExact(date.Trim(), new[] { "d/M/yy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return convertDateToMysqlString(parsed);
            return "";
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email.Trim();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The password rules: at least 8 characters, with an upper-case letter, a lower-case
        /// letter and a digit.
        /// </summary>
        public static bool checkPassword(string password)
        {
            return password.Length >= 8 && password.Any(char.IsUpper) && password.Any(char.IsLower) && password.Any(char.IsDigit);
        }

        /// <summary>
        /// kind "numbers": digits only; "decimal": digits with at most one point.
        /// </summary>
        public static bool IsTextAllowed(string text, string kind)
        {
            switch (kind)
            {
                case "numbers":
                    return Regex.IsMatch(text, "^[0-9]+$");
                case "decimal":
                    return Regex.IsMatch(text, @"^[0-9]*\.?[0-9]*$") && text.Length > 0;
                default:
                    return false;
            }
        }
    }
}
