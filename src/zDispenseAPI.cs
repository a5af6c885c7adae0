/*
 * Calls the dispense server's REST API and maps its patient records into zephyrPatientData.
 * callZAPI sends every request and returns the response body, or the string "false" on any
 * failure, which callers test for. It sends the bearer token held in dispenseDetails.curZToken and
 * fetches one through getNewToken when none is held. getNewToken calls callZAPI in login mode,
 * which skips the token step. testZDispense forces a fresh token as a connection check, and
 * getCustomerData looks up one patient by id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using RestSharp;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Web;

namespace MelvaZo
{
    public static class zDispenseAPI
    {
        public static String getNewToken()
        {
            String dbPassword;
            if(zephyrSettings.isTest)
            {
                dbPassword = dispenseDetails.dbTestPass;
            }
            else
            {
                dbPassword = dispenseDetails.dbPass;
            }
            String encodedPassword = HttpUtility.UrlEncode(dbPassword); // encode the password
            // The SHA-256 of the UTC day as eight digits, day first, plus the store key gives 64
            // uppercase hex characters, so the value changes each UTC day; the encoded password
            // follows it.
            String hashedPassword = EncodeStringSha256Hash(DateTime.UtcNow.ToString("ddMMyyyy") + dispenseDetails.zStoreKey) + encodedPassword; // create final string
            // getToken true stops callZAPI from asking for a token, which would call back into
            // this method.
            String jsonRes = callZAPI(Method.Post, "Login/user?Username="+dispenseDetails.dbUserName+"&Password="+ hashedPassword, "", "false", true);

            if (jsonRes == "false")
            {
                dispenseDetails.dispenseConnected = false;
                return "false";
            }

            // A reply without a token field gives null, which testZDispense treats as failure.
            var tokenJson = JsonConvert.DeserializeObject<tokenResponse>(jsonRes);

            return tokenJson.token;
      
        }


        private static string EncodeStringSha256Hash(string text)
        {    
            
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // BitConverter gives pairs like "AB-CD"; removing the dashes leaves plain hex.
                return BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", string.Empty);
            }


        }


        /// <summary>
        /// Returns the response body on HTTP 200, otherwise "false"; APIparameter is appended
        /// straight to endpoint.
        /// </summary>
        public static String callZAPI(Method apiMethod,String endpoint, String APIparameter = "", String reqBody = "false",bool getToken = false)
        {
            try
            {
                var client = new RestClient("http://" + dispenseDetails.dispenseServerIPAddress + ":8800/Api/");


                var request = new RestRequest(endpoint + APIparameter);

                request.Method = apiMethod;

                if (getToken == false)
                {
                    // A "false" token is the value stored after a failed login, so it counts as no
                    // token.
                    if (String.IsNullOrEmpty(dispenseDetails.curZToken) || dispenseDetails.curZToken == "false")
                    {
                        dispenseDetails.curZToken = getNewToken();
                    }
                    request.AddHeader("Authorization", "Bearer " + dispenseDetails.curZToken);
                }

                // Result blocks the calling thread until the request finishes.
                var response = client.ExecuteAsync(request).Result;



                // Transport failures show a dialog; non-200 replies are only logged.
                if (response.ErrorException != null)
                {
                    msgBox.Show(null, "ZDispense connection failed. " + response.ResponseStatus.ToString());
                    return "false";

                }

                else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return response.Content;

                else
                {
                    // write error to log
                    String logEndpoint = getToken ? endpoint.Split('?')[0] : endpoint;
                    // For login calls the query is cut from the logged endpoint, so the username
                    // and password parameters are not written.
                    Utility.LogFile("API Fail", response.StatusCode.ToString() + ":" + response.Content, apiMethod.ToString() + " " + logEndpoint, "zDispenseServer: " + APIparameter + reqBody);
                    return "false";
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or sending the request ends here and also yields
                // "false".
                Utility.LogFile(ex.Message, "Critial Error: Cannot contact ZDispense Server", "Api Utility", "RestAPI");
                return "false";
            }

        }

        
        /// <summary>
        /// Stores the new token only when login returned one.
        /// </summary>
        public static bool testZDispense()
{
    String newToken = getNewToken();

    if (newToken == null || newToken == "false")
    {
        return false;
    }
    else
    {
        dispenseDetails.curZToken = newToken;
        return true;
    }
}
        /// <summary>
        /// Text fields are trimmed and null becomes empty; id is trimmed too, while birth date,
        /// postcode and phone are copied unchanged.
        /// </summary>
        public static zephyrPatientData ConvertPatientData(zDispensePatientData patientData)
        {

            var newPatientData = new zephyrPatientData();
            newPatientData.FirstName = patientData.FirstName?.Trim() ?? "";
            newPatientData.LastName = patientData.LastName?.Trim() ?? ""; 
            newPatientData.Address = patientData.homeAddress?.Trim() ?? "";
            newPatientData.dispenseID = patientData.id.Trim();
            newPatientData.dateOfBirth = patientData.DateOfBirth;
            newPatientData.SuburbName = patientData.SuburbName?.Trim() ?? "";
            newPatientData.Postcode = patientData.homePostCode;
            newPatientData.custPhone = patientData.custPhone;

            return newPatientData;
        }

        /* Returns the zDispense patient data by zDispense id */
        public static zephyrPatientData getCustomerData(String ZdispenseID)
        {
            // The reply is a JSON array; only its first entry is converted.
            String apiRes = callZAPI(Method.Get,"Client?ids="+ZdispenseID);
            // A failed call or no such patient gives null, as the other dispense APIs do
            if (apiRes == "false") return null;
            // Parse from JSON

            var patientData = JsonConvert.DeserializeObject<List<zDispensePatientData>>(apiRes);


            // convert from zdispense data to zephyrdata
            return patientData.Count == 0 ? null : ConvertPatientData(patientData[0]);

        }


    }


}
