using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace MelvaZo.Tests
{
    /// <summary>
    /// The patient and import jobs with dispense type 2, through minfosAPI to the minfos replacement.
    /// </summary>
    [Collection("stubs")]
    public class PatientTests
    {
        /// <summary>
        /// Fetches the claims service's full patient list so a test can find a patient by
        /// CustomerID after changing it.
        /// </summary>
        static List<zephyrPatientData> patientList()
        {
            return JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getZephyrPatientList/")).patients;
        }

        [Fact]
        public void NameSearchFindsTheOneCustomer()
        {
            // Both search tasks must find only customer 1003. The address variant is given in
            // lower case, so the expected match does not depend on the letter case of the address.
            foreach (var (task, address) in new[] { ("getCustomerSearch", ""), ("getCustomerSearchWithAddress", "8 hill ave") })
            {
                var (json, ok) = minfosAPI.createTaskDetails(task, null, "mary", "jones", "", address);
                Assert.True(ok);
                var found = JsonConvert.DeserializeObject<MinfosResponse>(json).SEnvelope.SBody.SearchForCustomersByNameResponse.SearchForCustomersByNameResult.ACustomerIdentifier;
                Assert.Equal(1003, Assert.Single(found).ACode);
            }
            // When no customer matches, the expectation is a null identifier list rather than an
            // empty one.
            var (noneJson, _) = minfosAPI.createTaskDetails("getCustomerSearchWithAddress", null, "peter", "smith", "", "8 hill ave");
            Assert.Null(JsonConvert.DeserializeObject<MinfosResponse>(noneJson).SEnvelope.SBody.SearchForCustomersByNameResponse.SearchForCustomersByNameResult.ACustomerIdentifier);
        }

        [Fact]
        public void LinkedPatientTakesTheDispenseDetails()
        {
            zephyrPatientData dispensed = minfosAPI.getCustomerData("1003");
            Assert.Equal("Mary", dispensed.FirstName);
            Assert.Equal("8 Hill Ave", dispensed.Address);
            Assert.Equal("Ryde", dispensed.SuburbName);
            Assert.Equal("2112", dispensed.Postcode);
            Assert.Equal("1003", dispensed.dispenseID);

            // As the sync links a patient, then re-imports its details.
            string link = JsonConvert.SerializeObject(new zephyrPatientData { CustomerID = 3, dispenseID = "1003" });
            // Links claims patient 3 to dispense customer 1003 first, so the update below reaches
            // that patient.
            Assert.True(JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", link)).Result);
            dispensed.custPhone = "0400 111 222";
            // The changed phone number must show up in the claims patient list together with the
            // dispense ID.
            Assert.True(Utility.updateCustomerInfoOnly(dispensed));
            zephyrPatientData mary = patientList().Single(p => p.CustomerID == 3);
            Assert.Equal("0400 111 222", mary.custPhone);
            Assert.Equal("1003", mary.dispenseID);

            // A null patient is expected to return false.
            Assert.False(Utility.updateCustomerInfoOnly(null));

            zephyrPatientData noAddress = minfosAPI.getCustomerData("1009");
            Assert.Equal("Nora", noAddress.FirstName);
            // Customer 1009 has no address, and the empty postcode must come back as "" rather
            // than null.
            Assert.Equal("", noAddress.Postcode);
        }

        [Fact]
        public void AddedPatientIsListed()
        {
            // The ID of the new patient must be non-zero. The patient must also appear in the
            // import list, because it carries dispense ID 1008.
            int newID = Utility.addPatientToZephyr(minfosAPI.getCustomerData("1008"));
            Assert.NotEqual(0, newID);
            zephyrPatientData added = patientList().Single(p => p.CustomerID == newID);
            Assert.Equal("Marie", added.FirstName);
            Assert.Equal("1008", added.dispenseID);
            Assert.Contains(Utility.checkPatientList(), p => p.CustomerID == newID);
        }

        [Fact]
        public void ImportListHoldsOnlyActiveLinkedPatients()
        {
            List<int> ids = Utility.checkPatientList().Select(p => p.CustomerID).ToList();
            Assert.Contains(1, ids);
            Assert.Contains(2, ids);
            Assert.DoesNotContain(5, ids); // active, not linked
            Assert.DoesNotContain(6, ids); // inactive
            Assert.DoesNotContain(7, ids); // archived
        }

        [Fact]
        public void ScriptsAfterTheDateWithTheirPrescribers()
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // The date is sent in ISO form with a Z. Every script returned must be dated strictly
            // after it.
            List<AScript> scripts = minfosAPI.getPatientScriptList("1001", "2026-06-01T00:00:00Z", worker, "Jane Citizen");

            Assert.NotEmpty(scripts);
            Assert.All(scripts, s => Assert.True(s.ADispensedDate > new DateTime(2026, 6, 1)));
            Assert.DoesNotContain(scripts, s => s.ACode == 5001);
            AScript withPrescriber = scripts.Single(s => s.ACode == 5002);
            Assert.Equal("Dr Alice Green", withPrescriber.prescriberSurname);
            Assert.Equal("2345678A", withPrescriber.prescriberNumber);
            AScript without = scripts.Single(s => s.ACode == 5006);
            // A script with no prescriber gives an empty surname, while a prescriber code that is
            // missing from the dispense data gives null (see below).
            Assert.Equal("", without.prescriberSurname);

            // Customer 1008 has no scripts after the date, so the list is empty rather than null.
            Assert.Empty(minfosAPI.getPatientScriptList("1008", "2026-06-01T00:00:00Z", worker, "Marie Jones"));
            // Prescriber 509 is no longer in the dispense system.
            AScript prescriberGone = Assert.Single(minfosAPI.getPatientScriptList("1009", "2026-06-01T00:00:00Z", worker, "Nora Nohome"));
            Assert.Null(prescriberGone.prescriberSurname);
        }

        [Fact]
        public void UploadedScriptKeepsItsPrescriber()
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            AScript s5005 = minfosAPI.getPatientScriptList("1001", "2026-06-01T00:00:00Z", worker, "Jane Citizen").Single(s => s.ACode == 5005);
            // Only scripts marked for claiming are expected to count, so 5005 is flagged before it
            // is attached to Jane's record.
            s5005.claimItem = true;
            zephyrPatientData jane = Utility.checkPatientList().Single(p => p.dispenseID == "1001");
            jane.scripts = new List<IZephyrScriptData> { s5005 };

            // As frmImportScripts.btnUpload_Click sends the batch and then reads its requirements.
            string upload = JsonConvert.SerializeObject(new zephyrResponseDataList { patients = new List<zephyrPatientData> { jane } });
            int batchID = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "scripts/addNewBatch/", true, "", upload, "")).newID;
            // The batch ID from addNewBatch selects the batch whose requirements are read back.
            // Script 5005 must still carry the prescriber that came from the dispense data.
            string required = Utility.callZephyrAPI(Method.Get, "scripts/checkBatchRequirements/", true, batchID.ToString(), "", "");
            zephyrScriptData sent = JsonConvert.DeserializeObject<zephyrResponseDataList>(required).scripts.Single(s => s.dispenseScriptID == "5005");
            Assert.Equal("Dr Bob White", sent.prescriberName);
            Assert.Equal("3456789B", sent.prescriberNo);
        }
    }
}
