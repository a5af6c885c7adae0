/*
 * Points the dispense server name at an address where nothing listens and checks that the minfos
 * and POSWORKS calls return failure and write to the error log. The server name and password are
 * static settings shared with the other "stubs" tests, so each test saves them first and puts them
 * back in its finally block.
 */
using System.IO;
using Xunit;

namespace MelvaZo.Tests
{
    /// <summary>
    /// Dispense servers that are not there; 127.0.0.2 is a loopback address where nothing listens.
    /// </summary>
    [Collection("stubs")]
    public class ErrorPathTests
    {
        [Fact]
        public void UnreachableMinfosFailsAndLogs()
        {
            string server = dispenseDetails.dispenseServerCompName;
            dispenseDetails.dispenseServerCompName = "127.0.0.2";
            try
            {
                Assert.False(minfosAPI.testMinfos());
                Assert.Null(minfosAPI.getCustomerData("1003"));
                // Expects the failed fetch to have added the last entry in the run's own
                // ErrorLog.txt (see TestHome), ending with the task name and an empty detail.
                Assert.EndsWith("| get customerData | " + System.Environment.NewLine, File.ReadAllText(TestHome.logPath));
            }
            finally
            {
                dispenseDetails.dispenseServerCompName = server;
            }
        }

        [Fact]
        public void MissingPosworksServerKeepsTheConnectionAndHidesThePassword()
        {
            string server = dispenseDetails.dispenseServerCompName, password = dispenseDetails.dbPass;
            dispenseDetails.dispenseServerCompName = "127.0.0.2";
            dispenseDetails.dbPass = "Secret-Pass";
            // Set to a marker so the test can show that the failed check leaves the earlier
            // connection string in place.
            dispenseDetails.dbConString = "tested before";
            try
            {
                Assert.False(posworksAPI.testPosworks(false));
                Assert.Equal("tested before", dispenseDetails.dbConString);
                string log = File.ReadAllText(TestHome.logPath);
                Assert.Contains("testPosworks:", log);
                Assert.Contains(@"127.0.0.2\POSWORKS", log);
                // The log must name the server and database but not the password set just above.
                Assert.DoesNotContain("Secret-Pass", log);
            }
            finally
            {
                dispenseDetails.dispenseServerCompName = server;
                dispenseDetails.dbPass = password;
            }
        }
    }
}
