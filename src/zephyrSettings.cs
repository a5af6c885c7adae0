using System;
using System.IO;
using Newtonsoft.Json;

namespace MelvaZo
{
    /// <summary>
    /// What is kept in LocalApplicationData\MelvaZo\settings.json, beside ErrorLog.txt.
    /// </summary>
    public class settingsData
    {
        public static string settingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelvaZo", "settings.json");

        /// <summary>
        /// The claims service; by default the replacement in stubs/ on this machine.
        /// </summary>
        public string zephyrURL { get; set; } = "http://localhost:5080/";
        public bool isTest { get; set; }
        public bool autoLogin { get; set; }
        public string validationToken { get; set; }
        public string thisAPIKey { get; set; }
        public string thisREFKey { get; set; }

        public static settingsData load()
        {
            return File.Exists(settingsPath) ? JsonConvert.DeserializeObject<settingsData>(File.ReadAllText(settingsPath)) : new settingsData();
        }

        public void save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            File.WriteAllText(settingsPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }

    /// <summary>
    /// Session state; the values that sign-in sets are saved to the settings file as they are set.
    /// </summary>
    public static class zephyrSettings
    {
        internal static settingsData stored = settingsData.load();

        public static string zephyrURL => stored.zephyrURL;
        public static bool isTest => stored.isTest;
        public static bool autoLogin
        {
            get { return stored.autoLogin; }
            set { stored.autoLogin = value; stored.save(); }
        }
        public static string validationToken
        {
            get { return stored.validationToken; }
            set { stored.validationToken = value; stored.save(); }
        }
        public static string thisAPIKey
        {
            get { return stored.thisAPIKey; }
            set { stored.thisAPIKey = value; stored.save(); }
        }
        public static string thisREFKey
        {
            get { return stored.thisREFKey; }
            set { stored.thisREFKey = value; stored.save(); }
        }
        public static string infoData { get; set; }
        public static string pharmacyShortCode { get; set; }
    }

    public static class config
    {
        /// <summary>
        /// Loads the API keys stored at the last sign-in, with the rest of the settings file.
        /// </summary>
        public static void getAPIKeys()
        {
            zephyrSettings.stored = settingsData.load();
        }
    }

    /// <summary>
    /// The dispense system's connection; the chemist's profile fills it (Utility.getProfileData).
    /// </summary>
    public static class dispenseDetails
    {
        /// <summary>
        /// 1 and 5 posworks, 2 minfos, 3 zDispense, 4 corum.
        /// </summary>
        public static int? dispenseType { get; set; }
        public static string dispenseServerCompName { get; set; }
        public static string dispenseServerIPAddress => dispenseServerCompName;
        public static string zStoreKey { get; set; }
        public static string dbUserName { get; set; }
        public static string dbPass { get; set; }
        public static string dbTestPass { get; set; }
        /// <summary>
        /// Set by a successful connection test.
        /// </summary>
        public static string dbConString { get; set; }
        public static string curZToken { get; set; }
        public static bool dispenseConnected { get; set; }
    }

    /// <summary>
    /// The minfos SOAP services on the saved dispense server, and the SOAPAction of each operation.
    /// </summary>
    public static class minfosDetails
    {
        static string serviceURL => "http://" + dispenseDetails.dispenseServerCompName + ":8801/";
        public static string CustomerURL => serviceURL + "CustomerService.svc";
        public static string ScriptURL => serviceURL + "ScriptService.svc";
        public static string PrescriberURL => serviceURL + "PrescriberService.svc";
        public static string CustomerAction => "http://tempuri.org/ICustomerService/GetCustomers";
        public static string CustomerSearchAction => "http://tempuri.org/ICustomerService/SearchForCustomersByName";
        public static string getScriptCodesAction => "http://tempuri.org/IScriptService/SearchForScriptsByCustomerCodes";
        public static string getScriptsAction => "http://tempuri.org/IScriptService/GetScripts";
        public static string getPrescriberAction => "http://tempuri.org/IPrescriberService/GetPrescribers";
    }
}
