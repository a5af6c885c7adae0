/*
 * Shapes of the claims service's JSON, both what the program sends and what it reads back. Member
 * names serve as JSON keys, so renaming one changes what is sent and read. zephyrResponseDataList
 * is the one reply type for every call, with Result as its success flag. zephyrPatientData joins a
 * claims patient to its dispense record through dispenseID. IZephyrScriptData lets scripts from
 * every dispense system sit in one list.
 */
using System.Collections.Generic;

namespace MelvaZo
{
    /// <summary>
    /// Body of the sign-in call.
    /// </summary>
    public class loginDetails
    {
        public string ChemShortCode { get; set; }
        public string chemistPassword { get; set; }
    }

    /// <summary>
    /// The claims service's reply; each call fills the members it is about.
    /// </summary>
    public class zephyrResponseDataList
    {
        /// <summary>
        /// The success flag. addPatientToZephyr, for example, returns newID only when this is true
        /// and 0 otherwise.
        /// </summary>
        public bool Result { get; set; }
        public string token { get; set; }
        public string refreshToken { get; set; }
        public string validationToken { get; set; }
        public int newID { get; set; }
        /// <summary>
        /// Utility.checkPatientList keeps only entries with activeClaim true, archive 0 and a
        /// non-empty dispenseID.
        /// </summary>
        public List<zephyrPatientData> patients { get; set; }
        public List<zephyrScriptData> scripts { get; set; }
        public List<zephyrItemData> items { get; set; }
        public List<dispenseSystemData> dispenseSystems { get; set; }
        public List<InsCompList> inscomps { get; set; }
        public List<EmployerList> employers { get; set; }
        public List<lawyerList> lawyers { get; set; }
        public List<zephyrBatchData> batches { get; set; }
        public List<zephyrStatementData> statements { get; set; }
    }

    /// <summary>
    /// The chemist's profile: the dispense system settings, and the reset-password request.
    /// </summary>
    public class ZephyrProfileResponse
    {
        /// <summary>
        /// getProfileData copies ServerName, zStoreKey, dispenseType and the three db fields into
        /// dispenseDetails, and copies infoData and ChemShortCode into zephyrSettings.
        /// </summary>
        public string ServerName { get; set; }
        public string zStoreKey { get; set; }
        /// <summary>
        /// Nullable. A profile without a type gives null, which matches none of checkCon's cases,
        /// so dispenseConnected is set to false.
        /// </summary>
        public int? dispenseType { get; set; }
        public string infoData { get; set; }
        public string email { get; set; }
        public string chemistPass { get; set; }
        public string token { get; set; }
        public string ChemShortCode { get; set; }
        public string dbUserName { get; set; }
        public string dbPass { get; set; }
        public string dbTestPass { get; set; }
    }

    public class zephyrPatientData
    {
        public int CustomerID { get; set; }
        public int ClaimID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The first name followed by the claim's designator, as the import window heads it.
        /// </summary>
        public string firstNameWithDes => string.IsNullOrEmpty(Designator) ? FirstName : FirstName + " (" + Designator + ")";
        public string Address { get; set; }
        public string SuburbName { get; set; }
        public string Postcode { get; set; }
        public string custPhone { get; set; }
        public string dateOfBirth { get; set; }
        /// <summary>
        /// The linked dispense record's key, held as text for every system. A null or empty value
        /// leaves the patient out of checkPatientList.
        /// </summary>
        public string dispenseID { get; set; }
        public bool activeClaim { get; set; }
        /// <summary>
        /// 0, or -1 when archived.
        /// </summary>
        public int archive { get; set; }
        public bool isSelected { get; set; }
        /// <summary>
        /// Typed by the interface, so posworks, corum and zDispense scripts, minfos AScript rows
        /// and claims-service scripts can share one list.
        /// </summary>
        public List<IZephyrScriptData> scripts { get; set; }
        public int? InsCompID { get; set; }
        public string ClaimNumber { get; set; }
        /// <summary>
        /// Used by firstNameWithDes. FirstName "Ann" with Designator "2" gives "Ann (2)"; a null or
        /// empty Designator gives "Ann".
        /// </summary>
        public string Designator { get; set; }
        public int? EmployerID { get; set; }
        public string DateOfInjury { get; set; }
        public string Injury { get; set; }
        public string ClaimManager { get; set; }
        public string ClaimManagerEmail { get; set; }
        public int? LawyerID { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// What every dispense system's script offers to the import and upload; the upload sends
    /// these members for the claims service to list the script later.
    /// </summary>
    public interface IZephyrScriptData
    {
        /// <summary>
        /// The settable members are stored on every implementing object. The get-only ones let
        /// AScript compute them from its a: fields.
        /// </summary>
        bool isEnabled { get; set; }
        bool claimItem { get; set; }
        double pharmAmount { get; }
        double costPrice { get; set; }
        string dispenseScriptID { get; }
        string dispenseItemID { get; }
        string itemBarcode { get; }
        string patientFirstName { get; set; }
        string patientSurname { get; set; }
        string scriptNumber { get; }
        string ItemName { get; }
        /// <summary>
        /// Text in yyyy-MM-dd form, as written by the posworks setter, Corum's CONVERT style 23 and
        /// AScript's getter.
        /// </summary>
        string DateDispensed { get; }
        int? Qty { get; }
    }

    /// <summary>
    /// A script as the claims service keeps it, and a manually entered script.
    /// </summary>
    public class zephyrScriptData : IZephyrScriptData
    {
        public bool isEnabled { get; set; }
        public bool claimItem { get; set; }
        /// <summary>
        /// Settable here although the interface only reads it, so JSON replies and manual entry can
        /// fill it.
        /// </summary>
        public double pharmAmount { get; set; }
        public double costPrice { get; set; }
        public string dispenseScriptID { get; set; }
        public string dispenseItemID { get; set; }
        public string itemBarcode { get; set; }
        public string patientFirstName { get; set; }
        public string patientSurname { get; set; }
        public int ClaimID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? PaymentID { get; set; }
        public string scriptNumber { get; set; }
        public int? ItemID { get; set; }
        public string ItemName { get; set; }
        public string txtItem { get; set; }
        public string DateDispensed { get; set; }
        public string prescribedDate { get; set; }
        public int? Qty { get; set; }
        public string prescriberName { get; set; }
        public string prescriberNo { get; set; }
    }

    public class zephyrItemData
    {
        public int ItemID { get; set; }
        public string ItemName { get; set; }
    }

    public class dispenseSystemData
    {
        /// <summary>
        /// Uses the same numbers as checkCon's cases: 1 and 5 go to posworksAPI, 2 to minfosAPI, 3
        /// to zDispenseAPI and 4 to corumAPI.
        /// </summary>
        public int dispenseType { get; set; }
        public string dispenseName { get; set; }
    }

    public class InsCompList
    {
        public int InsCompID { get; set; }
        public string InsCompName { get; set; }
    }

    public class EmployerList
    {
        public int EmployerID { get; set; }
        public string EmployerName { get; set; }
    }

    public class lawyerList
    {
        public int LawyerID { get; set; }
        public string LawyerName { get; set; }
    }

    public class zephyrBatchData
    {
        public int BatchID { get; set; }
        public string BatchDate { get; set; }
    }

    public class zephyrStatementData
    {
        public int StatementID { get; set; }
        public string StatementDate { get; set; }
        public double StatementTotal { get; set; }
    }

    /// <summary>
    /// An item of the status combos; with no display path the combo shows its name.
    /// </summary>
    public class ComboboxValue
    {
        /// <summary>
        /// Name is the shown text. Id is the value that belongs to the chosen item.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }

        public ComboboxValue(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
