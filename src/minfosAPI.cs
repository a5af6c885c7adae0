/*
 * Builds SOAP envelopes for customer, script and prescriber requests, posts them to the minfos
 * service endpoints, and turns the replies into typed objects for the rest of the program.
 * createTaskDetails picks the action, URL and envelope for a task name and hands them to
 * CallWebService, which sends synchronously and converts the XML reply to JSON.
 * createTaskDetailsNew does the same through callSoapAPI and PostSOAPRequestAsync, but returns
 * edited XML text instead. getPatientScriptList, getPrescriberDetailsInfo, testMinfos and
 * getCustomerData sit on top and deserialize that JSON into MinfosResponse. Endpoint settings come
 * from minfosDetails and credentials from dispenseDetails, and both are read on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;

namespace MelvaZo
{
    /// <summary>
    /// Holds no state of its own; every member is static and reads its settings from minfosDetails
    /// and dispenseDetails at call time.
    /// </summary>
    public class minfosAPI
    {
        /// <summary>
        /// Returns the reply as JSON with true on success. A WebException without a response gives
        /// ("", false). An HTTP 500, the status SOAP 1.1 uses for faults, gives ("", true), so
        /// callers that check only the flag treat a fault as a reachable service. Any other error
        /// status gives ("", false). Only WebException is caught, so an XmlException from the
        /// envelope or the reply reaches the caller.
        /// </summary>
        public static (string, bool) CallWebService(string minfosURL, string minfosAction, string minfosEnvelope)
        {        
            // Parsed before the try, so an envelope that is not well-formed XML throws
            // XmlException to the caller instead of becoming a false result.
            XmlDocument soapEnvelopeXml = CreateSoapEnvelope(minfosEnvelope);
            try
            {
                HttpWebRequest webRequest = CreateWebRequest(minfosURL, minfosAction);
                // On .NET the 3000 ms timeout also ends the BeginGetResponse path, so a server that
                // never answers ends the wait below with a WebException.
                webRequest.Timeout = 3000;
                // Writing the body starts the request, so the headers must already be set;
                // HttpWebRequest refuses header changes once writing has started.
                InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);
                IAsyncResult asyncResult = webRequest.BeginGetResponse(null, null);
                // Blocks the calling thread until the response arrives or the request fails.
                // EndGetResponse then returns the response or throws the WebException handled
                // below.
                asyncResult.AsyncWaitHandle.WaitOne();
                string soapResult;
                using (WebResponse webResponse = webRequest.EndGetResponse(asyncResult))
                {
                    using (var rd = new StreamReader(webResponse.GetResponseStream()))
                    {
                        soapResult = rd.ReadToEnd();
                    }

                    XmlDocument soapResultXML = new XmlDocument();

                    //Attempt to update XML structure at the highest nodes for JSON Deserialization

                    soapResult = soapResult.Replace("<GetCustomersResult", "<GetCustomersResult xmlns:json='http://james.newtonking.com/projects/json'");
                    // Json.NET's SerializeXmlNode emits an element as a JSON array when it carries
                    // json:Array='true', even if it occurs only once. Without this marker a single
                    // customer would become a plain object, and the ACustomer[0] lookup in
                    // getCustomerData would not find a list. The json prefix only resolves because
                    // the result element edited just before now declares its namespace; without
                    // that declaration LoadXml would reject the attribute.
                    soapResult = soapResult.Replace("<a:Customer>", "<a:Customer json:Array='true'>");
                    // The same pair of edits (namespace on the result element, array marker on
                    // each item) is repeated for name searches, script details and script-code
                    // searches. Every Replace runs on every reply, and text that is absent is left
                    // unchanged. A prescriber reply therefore passes through with no marker, and
                    // its prescriber element stays a single object. Items are matched only as
                    // exact tags with the a: prefix and no attributes.
                    soapResult = soapResult.Replace("<SearchForCustomersByNameResult", "<SearchForCustomersByNameResult xmlns:json='http://james.newtonking.com/projects/json'");
                    soapResult = soapResult.Replace("<a:CustomerIdentifier>", "<a:CustomerIdentifier json:Array='true'>");
                    soapResult = soapResult.Replace("<GetScriptsResult", "<GetScriptsResult xmlns:json='http://james.newtonking.com/projects/json'");
                    soapResult = soapResult.Replace("<a:Script>", "<a:Script json:Array='true'>");
                    soapResult = soapResult.Replace("<SearchForScriptsByCustomerCodesResult", "<SearchForScriptsByCustomerCodesResult xmlns:json='http://james.newtonking.com/projects/json'");
                    soapResult = soapResult.Replace("<a:ScriptIdentifier>", "<a:ScriptIdentifier json:Array='true'>");

                    // Throws XmlException if the edited reply is not well-formed; it is not caught
                    // in this method.
                    soapResultXML.LoadXml(soapResult);
                    return (JsonConvert.SerializeXmlNode(soapResultXML), true);

                }
            }
            catch (WebException e)
            {
                // No response object means the server was never reached or did not answer before
                // the timeout.
                if (e.Response == null)
                {
                    return ("", false);
                }
                using var standardResponse = (HttpWebResponse)(e.Response);
                if (standardResponse.StatusCode == HttpStatusCode.InternalServerError)
                {
                    return ("", true);
                }
                return ("", false);
             
            }
        }

        /// <summary>
        /// Async counterpart of the send path in CallWebService. It posts through
        /// PostSOAPRequestAsync and applies the same json:Array edits, but returns the edited XML
        /// as text without parsing or converting it. The status code is not checked, so a fault
        /// body comes back like any other reply. Any exception, including a timeout, becomes an
        /// empty string.
        /// </summary>
        private static async Task<string> callSoapAPI (string url, string action, string xmlSOAP)
        {
            try
            {
                var soapResult = await PostSOAPRequestAsync(url, xmlSOAP, action);
                soapResult = soapResult.Replace("<GetCustomersResult", "<GetCustomersResult xmlns:json='http://james.newtonking.com/projects/json'");
                soapResult = soapResult.Replace("<a:Customer>", "<a:Customer json:Array='true'>");
                soapResult = soapResult.Replace("<SearchForCustomersByNameResult", "<SearchForCustomersByNameResult xmlns:json='http://james.newtonking.com/projects/json'");
                soapResult = soapResult.Replace("<a:CustomerIdentifier>", "<a:CustomerIdentifier json:Array='true'>");
                soapResult = soapResult.Replace("<GetScriptsResult", "<GetScriptsResult xmlns:json='http://james.newtonking.com/projects/json'");
                soapResult = soapResult.Replace("<a:Script>", "<a:Script json:Array='true'>");
                soapResult = soapResult.Replace("<SearchForScriptsByCustomerCodesResult", "<SearchForScriptsByCustomerCodesResult xmlns:json='http://james.newtonking.com/projects/json'");
                soapResult = soapResult.Replace("<a:ScriptIdentifier>", "<a:ScriptIdentifier json:Array='true'>");
                return soapResult;
            } catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Creates a fresh handler and HttpClient for each call, using the same user name and
        /// password fields as the database settings as network credentials. No timeout is set, so
        /// HttpClient's default of 100 seconds applies.
        /// </summary>
        private static async Task<string> PostSOAPRequestAsync(string url, string text, string action)
        {
            NetworkCredential creds = new NetworkCredential(dispenseDetails.dbUserName, dispenseDetails.dbPass);
            HttpClientHandler aHandler = new HttpClientHandler { Credentials = creds };
            using (var httpClient = new HttpClient(aHandler))
            {
                using (HttpContent content = new StringContent(text, Encoding.UTF8, "text/xml"))
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        request.Headers.Add("SOAPAction", action);
                        request.Content = content;

                        // ResponseHeadersRead completes as soon as the headers arrive. The body
                        // must be read before the response is disposed, and the nested using keeps
                        // that order.
                        using (HttpResponseMessage response =await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                }
            }
    }

            /// <summary>
            /// Sets the SOAPAction header and XML content type that SOAP 1.1 over HTTP uses. The
            /// credentials are sent when the server issues an authentication challenge.
            /// </summary>
            private static HttpWebRequest CreateWebRequest(string url, string action)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Headers.Add("SOAPAction", action);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            webRequest.Credentials = new NetworkCredential(dispenseDetails.dbUserName, dispenseDetails.dbPass);
            return webRequest;
        }

        /// <summary>
        /// LoadXml throws XmlException on an empty string or malformed XML.
        /// </summary>
        private static XmlDocument CreateSoapEnvelope(string taskEnvelope)
        {
            XmlDocument soapEnvelopeDocument = new XmlDocument();
            soapEnvelopeDocument.LoadXml(taskEnvelope);
            return soapEnvelopeDocument;
        }
        /// <summary>
        /// Disposing the stream completes the request body, which must happen before
        /// BeginGetResponse is called.
        /// </summary>
        private static void InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            using (Stream stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }
        }
        /// <summary>
        /// Creates minfos XML envelope for different requests and calls the web service with it
        /// </summary>
     
        public static (string, bool) createTaskDetails(string task, List<genericCodeList> envelopeList = null, string firstName = "", string lastName = "", string searchCode = "", string address = "", string scriptDates = "")
        {
            // An unknown task leaves action, URL and envelope empty. CreateSoapEnvelope then
            // throws XmlException on the empty envelope, and that exception reaches the caller.
            string action = "";
            string url = "";
            string currentSoapEnvelope = "";
            switch (task)
            {
                case ("getCustomerDetails"): // Returns Customer details for requested dispense Id
                    action = minfosDetails.CustomerAction;
                    url = minfosDetails.CustomerURL;
                    // envelopeList must be non-null here and for getScriptsDetails, because the
                    // envelope builders iterate over it; its default is null.
                    currentSoapEnvelope = getCustomerDetails(envelopeList);
                    break;
                case ("getCustomerSearch"):
                    // Single quotes are doubled only for this task, before XML escaping, so a name
                    // like O'Brien is sent as O''Brien (and then escaped as O&apos;&apos;Brien).
                    if (lastName.Contains("'"))
                    {
                        lastName = lastName.Replace("'", "''");
                    }
                    if (firstName.Contains("'"))
                    {
                        firstName = firstName.Replace("'", "''");
                    }
                    action = minfosDetails.CustomerSearchAction;
                    url = minfosDetails.CustomerURL;
                    currentSoapEnvelope = getCustomerSearch(firstName, lastName);
                    break;
                case ("getCustomerSearchWithAddress"):
                    action = minfosDetails.CustomerSearchAction;
                    url = minfosDetails.CustomerURL;
                    currentSoapEnvelope = getCustomerSearchWithAddress(firstName, lastName, address);
                    break;
                case ("getScriptCodes"):
                    action = minfosDetails.getScriptCodesAction;
                    url = minfosDetails.ScriptURL;
                    // For getScriptCodes, searchCode is read as the customer code and scriptDates
                    // as the start date; getPrescriberDetails reuses searchCode as the prescriber
                    // code.
                    currentSoapEnvelope = getScriptCodes(searchCode, scriptDates);
                    break;
                case ("getScriptsDetails"):
                    action = minfosDetails.getScriptsAction;
                    url = minfosDetails.ScriptURL;
                    currentSoapEnvelope = getScriptDetails(envelopeList);
                    break;
                case ("getPrescriberDetails"):
                    action = minfosDetails.getPrescriberAction;
                    url = minfosDetails.PrescriberURL;
                    currentSoapEnvelope = getPrescriberDetails(searchCode);
                    break;
            }

            // Returns CallWebService's pair unchanged; Item1 holds either JSON or an empty string.
            return CallWebService(url, action, currentSoapEnvelope);
        }
        /// <summary>
        /// Uses the same task table as createTaskDetails, except that names for getCustomerSearch
        /// are not quote-doubled. The result is the edited XML text from callSoapAPI, or an empty
        /// string on failure, rather than JSON.
        /// </summary>
        public static async Task<string> createTaskDetailsNew(string task, List<genericCodeList> envelopeList = null, string firstName = "", string lastName = "", string searchCode = "", string address = "", string scriptDates = "")
        {
            
            string action = "";
            string url = "";
            string currentSoapEnvelope = "";
            switch (task)
            {
                case ("getCustomerDetails"): // Returns Customer details for requested dispense Id
                    action = minfosDetails.CustomerAction;
                    url = minfosDetails.CustomerURL;
                    currentSoapEnvelope = getCustomerDetails(envelopeList);
                    break;
                case ("getCustomerSearch"):

                    action = minfosDetails.CustomerSearchAction;
                    url = minfosDetails.CustomerURL;
                    currentSoapEnvelope = getCustomerSearch(firstName, lastName);
                    break;
                case ("getCustomerSearchWithAddress"):
                    action = minfosDetails.CustomerSearchAction;
                    url = minfosDetails.CustomerURL;
                    currentSoapEnvelope = getCustomerSearchWithAddress(firstName, lastName, address);
                    break;
                case ("getScriptCodes"):
                    action = minfosDetails.getScriptCodesAction;
                    url = minfosDetails.ScriptURL;
                    currentSoapEnvelope = getScriptCodes(searchCode, scriptDates);
                    break;
                case ("getScriptsDetails"):
                    action = minfosDetails.getScriptsAction;
                    url = minfosDetails.ScriptURL;
                    currentSoapEnvelope = getScriptDetails(envelopeList);
                    break;
                case ("getPrescriberDetails"):
                    action = minfosDetails.getPrescriberAction;
                    url = minfosDetails.PrescriberURL;
                    currentSoapEnvelope = getPrescriberDetails(searchCode);
                    break;
            }

            return await callSoapAPI(url, action, currentSoapEnvelope);
        }
        /// <summary>
        /// Wraps each code in an arr:int element inside CustomerCodes, inserting its ToString text
        /// without escaping. Codes 5 and 9 give
        /// &lt;arr:int&gt;5&lt;/arr:int&gt;&lt;arr:int&gt;9&lt;/arr:int&gt;, each preceded by
        /// spaces. An empty list yields an empty CustomerCodes element, and a null list throws when
        /// iterated.
        /// </summary>
        public static string getCustomerDetails(IEnumerable<genericCodeList> customerList)
        {
            string soapEnvelope = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Customer"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:GetCustomers>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:CustomerCodes >";
            string customerCodesXML = "";
            foreach (genericCodeList c in customerList)
            {
                customerCodesXML = customerCodesXML + @"               <arr:int>" + c.ACode.ToString() + "</arr:int>";
            }
            string soapEnvelopeEnd = @"</nup:CustomerCodes>
                            <!--Optional:-->
                         </tem:request>
                      </tem:GetCustomers>
                   </soapenv:Body>
                </soapenv:Envelope> ";
            return soapEnvelope + customerCodesXML + soapEnvelopeEnd;
        }
        /// <summary>
        /// Built the same way as getCustomerDetails, but against the Script contract namespace,
        /// listing ScriptCodes for GetScripts.
        /// </summary>
        public static string getScriptDetails(IEnumerable<genericCodeList> scriptList)
        {
            string soapEnvelope = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Script"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:GetScripts>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:ScriptCodes  >";
            string scriptCodesXML = "";
            foreach (genericCodeList c in scriptList)
            {
                scriptCodesXML = scriptCodesXML + @"               <arr:int>" + c.ACode.ToString() + "</arr:int>";
            }
            string soapEnvelopeEnd = @"</nup:ScriptCodes >
                            <!--Optional:-->
                         </tem:request>
                      </tem:GetScripts>
                   </soapenv:Body>
                </soapenv:Envelope> ";
            return soapEnvelope + scriptCodesXML + soapEnvelopeEnd;
        }

        /// <summary>
        /// SecurityElement.Escape turns &amp;, &lt;, &gt;, double quotes and single quotes into
        /// entities, so a name cannot break the envelope's XML.
        /// </summary>
        public static string getCustomerSearch(string firstName, string lastName)
        {
            
            string customerSearch = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Customer"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:SearchForCustomersByName>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:FirstName>" + SecurityElement.Escape(firstName) + @"</nup:FirstName>
                            <!--Optional:-->
                            <nup:LastName>" + SecurityElement.Escape(lastName) + @"</nup:LastName>
                         </tem:request>
                      </tem:SearchForCustomersByName>
                   </soapenv:Body>
                </soapenv:Envelope> ";
            return customerSearch;
        }
        public static string getCustomerSearchWithAddress(string firstName, string lastName, string address)
        {
            string customerSearch = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Customer"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:SearchForCustomersByName>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:FirstName>" + SecurityElement.Escape(firstName) + @"</nup:FirstName>                           
                            <nup:LastName>" + SecurityElement.Escape(lastName) + @"</nup:LastName>
                            <nup:LastName>" + SecurityElement.Escape(address) + @"</nup:LastName>
                         </tem:request>
                      </tem:SearchForCustomersByName>
                   </soapenv:Body>
                </soapenv:Envelope> ";
            return customerSearch;
        }
      
        /// <summary>
        /// Sends a single customer code, escaped, inside an arr:int element, with scriptDate placed
        /// into FromDateTime exactly as given.
        /// </summary>
        public static string getScriptCodes(string customerCode, string scriptDate)
        {
            string scriptCodes = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Script"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:SearchForScriptsByCustomerCodes>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:CustomerCodes  >
                            <arr:int>" + SecurityElement.Escape(customerCode) + @"</arr:int> 
                            </nup:CustomerCodes >
                            <nup:FromDateTime>" + SecurityElement.Escape(scriptDate) + @"</nup:FromDateTime>
                            <!--Optional:-->
                         </tem:request>
                      </tem:SearchForScriptsByCustomerCodes>
                   </soapenv:Body>
                </soapenv:Envelope> ";

            return scriptCodes;
        }
            /// <summary>
            /// Sends a single prescriber code, escaped, inside an arr:int element of
            /// PrescriberCodes.
            /// </summary>
            public static string getPrescriberDetails(string prescriberCode)
        {
            string prescriberDetails = @"<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                                       xmlns:tem=""http://tempuri.org/"" 
                                       xmlns:nup=""http://schemas.datacontract.org/2004/07/NuPro.Midas.Services.EntityServices.Prescriber"" 
                                       xmlns:arr=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <tem:GetPrescribers>
                         <!--Optional:-->
                         <tem:request>
                            <!--Optional:-->
                            <nup:PrescriberCodes   >
                            <arr:int>" + SecurityElement.Escape(prescriberCode) + @"</arr:int> 
                            </nup:PrescriberCodes  >
                            <!--Optional:-->
                         </tem:request>
                      </tem:GetPrescribers>
                   </soapenv:Body>
                </soapenv:Envelope> ";
            return prescriberDetails;
        }
        /// <summary>
        /// First fetches the script codes for a customer from dateFrom, then the details of those
        /// scripts, then fills in each script's prescriber name and number. Progress is reported at
        /// 50 and 75 through worker, which must have WorkerReportsProgress set; otherwise
        /// ReportProgress throws and the method returns null. A customer with no script codes gives
        /// an empty list. Any exception, including a reply that is empty or lacks the expected
        /// nodes, is logged and gives null.
        /// </summary>
        public static List<AScript> getPatientScriptList(string customerCode, string dateFrom, BackgroundWorker worker, string pxName)
        {
            try
            {
                List<AScript> scriptResult = new List<AScript>();

                // Passed empty: getScriptCodes takes the customer from searchCode, not from this
                // list.
                List<genericCodeList> codesList = new List<genericCodeList>();
                worker.ReportProgress(50, pxName + " getting script codes");
                // Item1 is empty when the call fails; deserializing it yields null, and the
                // property chain then throws into the catch.
                List<AScriptIdentifier> scriptCodes = JsonConvert.DeserializeObject<MinfosResponse>(createTaskDetails("getScriptCodes", codesList, scriptDates: dateFrom, searchCode: customerCode).Item1).SEnvelope.SBody.SearchForScriptsByCustomerCodesResponse.SearchForScriptsByCustomerCodesResult.AScriptIdentifier;
                if (scriptCodes != null)
                {
                    List<genericCodeList> scriptIds = new List<genericCodeList>();

                    foreach (AScriptIdentifier x in scriptCodes)
                    {
                        scriptIds.Add(new genericCodeList { ACode = x.ACode });
                    }
                    worker.ReportProgress(75, pxName + " getting script data");
                    scriptResult = JsonConvert.DeserializeObject<MinfosResponse>(createTaskDetails("getScriptsDetails", scriptIds).Item1).SEnvelope.SBody.GetScriptsResponse.GetScriptsResult.AScript;

                    string curPrescriberNumber = "";
                    string curPrescriberName = "";
                    int? curPrescriberCode;
                    // Per-call cache of prescribers already fetched, so scripts that share a
                    // prescriber cost one lookup. Prescriber codes 42, 42 and 7 make two service
                    // calls, not three.
                    List<APrescriber> presStore = new List<APrescriber>();

                    foreach (AScript x in scriptResult)
                    {
                        curPrescriberCode = x.APrescriberCode;
                        // A script without a prescriber code gets empty strings for both fields.
                        if (curPrescriberCode == null)
                        {
                            curPrescriberNumber = "";
                            curPrescriberName = "";
                        }
                        else
                        {
                            APrescriber curPrescriber;
                            if (presStore.Exists(x => x.ACode.Equals(curPrescriberCode.Value)))
                            {
                                curPrescriber = presStore.Find(x => x.ACode.Equals(curPrescriberCode.Value));
                            }
                            else
                            {
                                // A failed lookup returns null; it is not cached, and the script
                                // gets no prescriber name or number.
                                curPrescriber = minfosAPI.getPrescriberDetailsInfo(curPrescriberCode.ToString());
                                if (curPrescriber != null) presStore.Add(curPrescriber);
                            }
                            // When the lookup returned null, both fields become null, unlike the
                            // empty strings used when there is no code.
                            curPrescriberName = curPrescriber?.AFullName;
                            curPrescriberNumber = curPrescriber?.APrescriberNumber;
                        }
                        x.prescriberNumber = curPrescriberNumber;
                        x.prescriberSurname = curPrescriberName;


                    }
                }
                return scriptResult;
            }
            catch (Exception e)
            {
                Utility.LogFile(e.Message, "", "getPatientScriptList", "", true);
                return null;
            }
        }
        /// <summary>
        /// Fetches a single prescriber by code. A failed call or a missing node is logged and
        /// returns null, which getPatientScriptList handles by not caching the result.
        /// </summary>
        public static APrescriber getPrescriberDetailsInfo(string prescriberCode)
        {
            try
            {
                return JsonConvert.DeserializeObject<MinfosResponse>(createTaskDetails("getPrescriberDetails", null, searchCode: prescriberCode).Item1).SEnvelope.SBody.GetPrescribersResponse.GetPrescribersResult.APrescriber;

            }
            catch (Exception e)
            {
                Utility.LogFile(e.Message, "", "get prescrber Details info", "", true);
                return null;
            }
        }

        /// <summary>
        /// Probes the service with a customer-details request for code 1. Because an HTTP 500 still
        /// yields true, a reachable server that returns a fault passes, while a missing response or
        /// any other error status fails. Exceptions from CallWebService other than WebException are
        /// not caught here.
        /// </summary>
        public static bool testMinfos()
        {
            List<genericCodeList> codesList = new List<genericCodeList>();
            codesList.Add(new genericCodeList { ACode = 1 });
            var (response, successful) = createTaskDetails("getCustomerDetails", codesList);
            return successful == true;
        }
        /// <summary>
        /// dispenseID must parse as an Int32. A non-numeric ID, a failed call or an empty customer
        /// list throws inside the try and returns null after logging. Only the first customer in
        /// the reply is converted.
        /// </summary>
        public static zephyrPatientData getCustomerData(string dispenseID)
        {
            try
            {
                List<genericCodeList> codesList = new List<genericCodeList>();
                codesList.Add(new genericCodeList { ACode = Convert.ToInt32(dispenseID) });
                var patientData = JsonConvert.DeserializeObject<MinfosResponse>(createTaskDetails("getCustomerDetails", codesList).Item1).SEnvelope.SBody.GetCustomersResponse.GetCustomersResult.ACustomer[0];
                return convertPatientData(patientData);
            }
            catch (Exception e)
            {
                Utility.LogFile(e.Message, "", "get customerData", "", true);
                return null;
            }
        }
        /// <summary>
        /// Missing text fields, and those of a missing address, become "".
        /// </summary>
        public static zephyrPatientData convertPatientData(ACustomer patientData)
        {
            // Created before the try so that if patientData is null, the logged exception still
            // leaves a blank object to return instead of null.
            zephyrPatientData newPatientData = new zephyrPatientData();

            try
            {
#pragma warning disable CS8601 // Possible null reference assignment.
                newPatientData = new zephyrPatientData
                {
                    FirstName = patientData.AFirstName ?? "",
                    LastName = patientData.ALastName ?? "",
                    Address = patientData.AAddress?.AStreet ?? "",
                    dispenseID = patientData.ACode.ToString(),
                    dateOfBirth = patientData.dateOfBirth ?? "",
                    SuburbName = patientData.AAddress?.ATown ?? "",
                    Postcode = patientData.AAddress?.APostCode?.ToString() ?? "",
                    custPhone = patientData.custPhone ?? ""


                };
#pragma warning restore CS8601 // Possible null reference assignment.

            }
            catch (Exception e) { Utility.LogFile(e.Message, "", "", "", false); }
            return newPatientData;
        }

    }

}
