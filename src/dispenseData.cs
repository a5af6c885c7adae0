/*
 * Row and reply shapes for the posworks, corum and zDispense systems. Each patient class exposes a
 * dispenseID read from its own key column. The script classes derive from zephyrScriptData, so
 * their rows can be handled as IZephyrScriptData together with those of the other systems.
 */
using System;

namespace MelvaZo
{
    /// <summary>
    /// A row of zephyr.Patient in the posworks Integrations database.
    /// </summary>
    public class posworksPatientData
    {
        public string PatientID { get; set; }
        /// <summary>
        /// Read-only alias, so code that handles any system's patient can ask for dispenseID
        /// whatever that system calls its key.
        /// </summary>
        public string dispenseID => PatientID;
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string Suburb { get; set; }
        public string Postcode { get; set; }
        public string dateOfBirth { get; set; }
        public string custPhone { get; set; }
    }

    /// <summary>
    /// A row of zephyr.Script in the posworks Integrations database.
    /// </summary>
    public class posworksScriptData : zephyrScriptData
    {
        public string PatientID { get; set; }
        /// <summary>
        /// Wraps the DateDispensed string. Setting 2026-03-05 14:20 stores "2026-03-05", so the
        /// time is dropped, and reading parses that text back, giving midnight.
        /// </summary>
        public DateTime DispensedDate
        {
            get { return DateTime.Parse(DateDispensed); }
            set { DateDispensed = value.ToString("yyyy-MM-dd"); }
        }
        public bool isDeferred { get; set; }
        public bool isDeleted { get; set; }
        public bool isOwing { get; set; }
    }

    /// <summary>
    /// A person as corumAPI reads it: posworks' patient under corum's PersonID.
    /// </summary>
    public class corumPatientData : posworksPatientData
    {
        public string PersonID
        {
            // Reads and writes the inherited PatientID, so dispenseID and posworks' conversion see
            // Corum's key with no extra mapping.
            get { return PatientID; }
            set { PatientID = value; }
        }
    }

    public class corumScriptData : zephyrScriptData
    {
        /// <summary>
        /// Filled from the PersonID column by corumAPI.getScriptData.
        /// </summary>
        public string PersonID { get; set; }
    }

    /// <summary>
    /// A client of the zDispense server.
    /// </summary>
    public class zDispensePatientData
    {
        public string id { get; set; }
        /// <summary>
        /// Surfaces the zDispense id as dispenseID, as PatientID does for posworks.
        /// </summary>
        public string dispenseID => id;
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string homeAddress { get; set; }
        public string SuburbName { get; set; }
        public string homePostCode { get; set; }
        public string DateOfBirth { get; set; }
        public string custPhone { get; set; }
    }

    public class zDispenseScriptData : zephyrScriptData
    {
        public bool isOwing { get; set; }
        public bool isDeferred { get; set; }
    }

    public class zDispenseStockData
    {
        public string id { get; set; }
        public double lastInvCostEx { get; set; }
        public double gstAmount { get; set; }
    }

    public class tokenResponse
    {
        public string token { get; set; }
    }
}
