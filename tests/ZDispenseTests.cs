using Xunit;

namespace MelvaZo.Tests
{
    /// <summary>
    /// The patient jobs with dispense type 3, through zDispenseAPI to the zDispense replacement.
    /// </summary>
    [Collection("stubs")]
    public class ZDispenseTests
    {
        [Fact]
        public void LinkedPatientTakesTheDispenseDetails()
        {
            zephyrPatientData mary = zDispenseAPI.getCustomerData("1003");
            Assert.Equal("Mary", mary.FirstName);
            Assert.Equal("8 Hill Ave", mary.Address);
            Assert.Equal("Ryde", mary.SuburbName);

            zephyrPatientData noAddress = zDispenseAPI.getCustomerData("1009");
            Assert.Equal("Nora", noAddress.FirstName);
            Assert.Equal("", noAddress.Address);

            // An unknown code returns an empty client list, which is expected to give null.
            Assert.Null(zDispenseAPI.getCustomerData("9999"));
        }

        [Fact]
        public void FailedSignInIsTriedAgainAtTheNextCall()
        {
            string password = dispenseDetails.dbPass;
            // Clearing the token forces a fresh login. With the wrong dbPass, that login and so
            // the fetch must fail.
            dispenseDetails.curZToken = null;
            dispenseDetails.dbPass = "wrong-password";
            try
            {
                Assert.Null(zDispenseAPI.getCustomerData("1003"));
            }
            finally
            {
                dispenseDetails.dbPass = password;
            }
            // After the password is restored, the next call must sign in again and succeed.
            Assert.Equal("Mary", zDispenseAPI.getCustomerData("1003").FirstName);
        }
    }
}
