/*
 * Deserialisation targets for minfos SOAP replies once they have been turned into JSON. Element
 * names keep their namespace prefixes there, which is why the JsonProperty names read like a:Code.
 * SBody has one property per operation, and a reply fills only the one named like its response
 * element. ACustomer and AScript add computed members with the names used by the other systems'
 * classes, so minfos rows can be read like theirs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelvaZo
{
    /// <summary>
    /// The JSON that JsonConvert.SerializeXmlNode makes of a minfos SOAP reply: s:Envelope, s:Body,
    /// the operation's Response and Result, and the a: elements under the Result.
    /// </summary>
    public class MinfosResponse
    {
        /// <summary>
        /// The colon is part of the JSON key, so the name must match the reply's prefix exactly for
        /// this to be filled.
        /// </summary>
        [JsonProperty("s:Envelope")]
        public SEnvelope SEnvelope { get; set; }
    }

    public class SEnvelope
    {
        [JsonProperty("s:Body")]
        public SBody SBody { get; set; }
    }

    public class SBody
    {
        /// <summary>
        /// Each property is filled only when the reply has an element of that name, so a GetScripts
        /// reply leaves the four customer and prescriber properties null.
        /// </summary>
        public GetCustomersResponse GetCustomersResponse { get; set; }
        public SearchForCustomersByNameResponse SearchForCustomersByNameResponse { get; set; }
        public SearchForScriptsByCustomerCodesResponse SearchForScriptsByCustomerCodesResponse { get; set; }
        public GetScriptsResponse GetScriptsResponse { get; set; }
        public GetPrescribersResponse GetPrescribersResponse { get; set; }
    }

    public class GetCustomersResponse
    {
        public GetCustomersResult GetCustomersResult { get; set; }
    }

    public class GetCustomersResult
    {
        /// <summary>
        /// Each a:Customer element of the result becomes one entry.
        /// </summary>
        [JsonProperty("a:Customer")]
        public List<ACustomer> ACustomer { get; set; }
    }

    public class SearchForCustomersByNameResponse
    {
        public SearchForCustomersByNameResult SearchForCustomersByNameResult { get; set; }
    }

    public class SearchForCustomersByNameResult
    {
        [JsonProperty("a:CustomerIdentifier")]
        public List<ACustomerIdentifier> ACustomerIdentifier { get; set; }
    }

    public class SearchForScriptsByCustomerCodesResponse
    {
        public SearchForScriptsByCustomerCodesResult SearchForScriptsByCustomerCodesResult { get; set; }
    }

    public class SearchForScriptsByCustomerCodesResult
    {
        [JsonProperty("a:ScriptIdentifier")]
        public List<AScriptIdentifier> AScriptIdentifier { get; set; }
    }

    public class GetScriptsResponse
    {
        public GetScriptsResult GetScriptsResult { get; set; }
    }

    public class GetScriptsResult
    {
        [JsonProperty("a:Script")]
        public List<AScript> AScript { get; set; }
    }

    public class GetPrescribersResponse
    {
        public GetPrescribersResult GetPrescribersResult { get; set; }
    }

    public class GetPrescribersResult
    {
        /// <summary>
        /// A single object rather than a list, so this shape expects one a:Prescriber per reply.
        /// </summary>
        [JsonProperty("a:Prescriber")]
        public APrescriber APrescriber { get; set; }
    }

    public class ACustomer
    {
        /// <summary>
        /// The numeric customer code; dispenseID gives its decimal text, so 1042 becomes "1042".
        /// </summary>
        [JsonProperty("a:Code")]
        public int ACode { get; set; }
        [JsonProperty("a:FirstName")]
        public string AFirstName { get; set; }
        [JsonProperty("a:LastName")]
        public string ALastName { get; set; }
        [JsonProperty("a:Address")]
        public AAddress AAddress { get; set; }
        /// <summary>
        /// Kept as the reply's text rather than parsed, unlike AScript's dispensed date.
        /// </summary>
        [JsonProperty("a:DateOfBirth")]
        public string dateOfBirth { get; set; }
        [JsonProperty("a:Phone")]
        public string custPhone { get; set; }
        /// <summary>
        /// Read-only names shared with the other systems' patient classes, for code that reads a
        /// patient without knowing which system it came from.
        /// </summary>
        public string dispenseID => ACode.ToString();
        public string FirstName => AFirstName;
        public string LastName => ALastName;
    }

    public class AAddress
    {
        [JsonProperty("a:Street")]
        public string AStreet { get; set; }
        [JsonProperty("a:Town")]
        public string ATown { get; set; }
        [JsonProperty("a:PostCode")]
        public string APostCode { get; set; }
    }

    public class ACustomerIdentifier
    {
        [JsonProperty("a:Code")]
        public int ACode { get; set; }
    }

    public class AScriptIdentifier
    {
        [JsonProperty("a:Code")]
        public int ACode { get; set; }
    }

    public class AScript : IZephyrScriptData
    {
        [JsonProperty("a:Code")]
        public int ACode { get; set; }
        [JsonProperty("a:ScriptNumber")]
        public string AScriptNumber { get; set; }
        /// <summary>
        /// Parsed into a DateTime while deserialising. DateDispensed formats it back as text, so
        /// 2026-03-05T09:15:00 becomes "2026-03-05".
        /// </summary>
        [JsonProperty("a:DispensedDate")]
        public DateTime ADispensedDate { get; set; }
        [JsonProperty("a:IsDeferred")]
        public bool AIsDeferred { get; set; }
        [JsonProperty("a:IsDeleted")]
        public bool AIsDeleted { get; set; }
        [JsonProperty("a:PrescriberCode")]
        public int? APrescriberCode { get; set; }
        [JsonProperty("a:DrugCode")]
        public string ADrugCode { get; set; }
        [JsonProperty("a:APN")]
        public string AAPN { get; set; }
        [JsonProperty("a:DrugName")]
        public string ADrugName { get; set; }
        /// <summary>
        /// Nullable, and Qty passes it on unchanged, so an absent quantity stays null instead of
        /// becoming 0.
        /// </summary>
        [JsonProperty("a:Quantity")]
        public int? AQuantity { get; set; }
        [JsonProperty("a:Price")]
        public double APrice { get; set; }
        /// <summary>
        /// These keys carry no a: prefix. When the object is serialised they go out as prescriberNo
        /// and prescriberName, the names zephyrScriptData uses, and only JSON keys of those names
        /// fill them.
        /// </summary>
        [JsonProperty("prescriberNo")]
        public string prescriberNumber { get; set; }
        [JsonProperty("prescriberName")]
        public string prescriberSurname { get; set; }

        /// <summary>
        /// These members have no element in the reply, so deserialising leaves them at their
        /// defaults.
        /// </summary>
        public bool isEnabled { get; set; }
        public bool claimItem { get; set; }
        public double costPrice { get; set; }
        public string patientFirstName { get; set; }
        public string patientSurname { get; set; }
        /// <summary>
        /// These getters map the a: fields onto IZephyrScriptData; for example, ACode 5531 gives
        /// dispenseScriptID "5531".
        /// </summary>
        public double pharmAmount => APrice;
        public string dispenseScriptID => ACode.ToString();
        public string dispenseItemID => ADrugCode;
        public string itemBarcode => AAPN;
        public string scriptNumber => AScriptNumber;
        public string ItemName => ADrugName;
        public string DateDispensed => ADispensedDate.ToString("yyyy-MM-dd");
        public int? Qty => AQuantity;
    }

    public class APrescriber
    {
        [JsonProperty("a:Code")]
        public int ACode { get; set; }
        [JsonProperty("a:FullName")]
        public string AFullName { get; set; }
        [JsonProperty("a:PrescriberNumber")]
        public string APrescriberNumber { get; set; }
    }

    /// <summary>
    /// A code that minfosAPI writes into a request envelope.
    /// </summary>
    public class genericCodeList
    {
        /// <summary>
        /// Unlike ACustomerIdentifier it has no JsonProperty, so it serialises under the plain name
        /// ACode.
        /// </summary>
        public int ACode { get; set; }
    }
}
