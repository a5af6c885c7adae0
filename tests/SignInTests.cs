using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace MelvaZo.Tests
{
    [Collection("stubs")]
    public class SignInTests
    {
        [Fact]
        public void SignInKeepsKeysForAutoSignIn()
        {
            zephyrResponseDataList signedIn = StubServers.signIn("Pharm4cy!");
            Assert.True(signedIn.Result);
            Assert.False(string.IsNullOrEmpty(signedIn.token));
            Assert.False(StubServers.signIn("wrong-password").Result);

            // What login.getZephyrAPI sets when auto sign-in is ticked.
            zephyrSettings.thisAPIKey = signedIn.token;
            zephyrSettings.thisREFKey = signedIn.refreshToken;
            zephyrSettings.autoLogin = true;
            zephyrSettings.validationToken = signedIn.validationToken;

            // A fresh load of the settings file must return the values set just above, so these
            // setters are expected to write to the stored file.
            settingsData next = settingsData.load();
            Assert.True(next.autoLogin);
            Assert.Equal(signedIn.validationToken, next.validationToken);
            Assert.Equal(signedIn.refreshToken, next.thisREFKey);

            // Clears the stored API key. getAPIKeys must then set the token again, and the
            // authenticated call below proves that the token works.
            zephyrSettings.stored.thisAPIKey = null;
            config.getAPIKeys();
            Assert.Equal(signedIn.token, zephyrSettings.thisAPIKey);
            Assert.True(JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getDispenseSystems")).Result);
        }

        [Fact]
        public void ResetPasswordOfUnknownEmailIsNotFound()
        {
            string body = JsonConvert.SerializeObject(new ZephyrProfileResponse { email = "nobody@example.com", chemistPass = "Abcdefg1", token = "123456" });
            // The reply is the bare text "Not Found" rather than a JSON body.
            Assert.Equal("Not Found", Utility.callZephyrAPI(Method.Post, "register/tokenValidate/", false, "", body, ""));
        }

        [Fact]
        public void ProfileFillsDispenseDetails()
        {
            // Cleared first, because the fixture has already loaded the profile, so the assertions
            // prove that this call set them.
            dispenseDetails.dispenseServerCompName = null;
            dispenseDetails.dispenseType = null;
            zephyrSettings.infoData = null;

            Utility.getProfileData();

            Assert.Equal("localhost", dispenseDetails.dispenseServerCompName);
            Assert.Equal("localhost", dispenseDetails.dispenseServerIPAddress);
            Assert.Equal(2, dispenseDetails.dispenseType);
            Assert.Equal("STORE-KEY-0042", dispenseDetails.zStoreKey);
            Assert.Equal("melvazo", dispenseDetails.dbUserName);
            Assert.Equal("Disp3nse!", dispenseDetails.dbPass);
            Assert.Equal("North Wharf Pharmacy", zephyrSettings.infoData);
            Assert.Equal("NWP01", zephyrSettings.pharmacyShortCode);
        }
    }
}
