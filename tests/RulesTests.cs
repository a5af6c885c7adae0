/*
 * Checks the Utility date converters and input validators on fixed values. No server is needed, so
 * this class is not in the "stubs" collection.
 */
using System;
using Xunit;

namespace MelvaZo.Tests
{
    public class RulesTests
    {
        [Fact]
        public void DatesConvertToTheFormsTheCallersSend()
        {
            Assert.Equal("2026-06-01T10:30:00Z", Utility.convertDateToUTCString(new DateTime(2026, 6, 1, 10, 30, 0, DateTimeKind.Utc)));
            DateTime local = new DateTime(2026, 6, 1, 0, 0, 0, DateTimeKind.Local);
            // A local time is compared as an instant, because its UTC text depends on the
            // machine's time zone.
            Assert.Equal(local.ToUniversalTime(), DateTime.Parse(Utility.convertDateToUTCString(local)).ToUniversalTime());
            // The batch code is yyMMddHHmm: 2026-12-18 14:30 gives 26, 12, 18, 14, 30, which is
            // "2612181430".
            Assert.Equal("2612181430", Utility.convertDateBatchCode(new DateTime(2026, 12, 18, 14, 30, 0)));
            Assert.Equal("2026-12-18", Utility.convertDateToMysqlString(new DateTime(2026, 12, 18, 14, 30, 0)));
            // Day-first text with a two-digit year, so "8/12/26" means 8 December 2026.
            Assert.Equal("2026-12-08", Utility.convertToMysqlStringFromString("8/12/26"));
            Assert.Equal("2026-12-18", Utility.convertToMysqlStringFromString("18/12/2026"));
            // A date that does not exist, such as 31 February, gives an empty string rather than
            // an exception.
            Assert.Equal("", Utility.convertToMysqlStringFromString("31/02/26"));
        }

        [Theory]
        [InlineData("123", "numbers", true)]
        [InlineData("1.5", "numbers", false)]
        [InlineData("12.50", "decimal", true)]
        [InlineData("1.2.3", "decimal", false)]
        [InlineData("1a", "decimal", false)]
        public void TextAllowedByKind(string text, string kind, bool allowed)
        {
            Assert.Equal(allowed, Utility.IsTextAllowed(text, kind));
        }

        [Theory]
        [InlineData("Abcdefg1", true)]
        [InlineData("Abcde1", false)]
        [InlineData("abcdefg1", false)]
        [InlineData("ABCDEFG1", false)]
        [InlineData("Abcdefgh", false)]
        public void PasswordRules(string password, bool strong)
        {
            Assert.Equal(strong, Utility.checkPassword(password));
        }

        [Theory]
        [InlineData("owner@example.com", true)]
        [InlineData("owner@", false)]
        [InlineData("Owner <owner@example.com>", false)]
        [InlineData("", false)]
        public void EmailFormat(string email, bool valid)
        {
            Assert.Equal(valid, Utility.IsValidEmail(email));
        }
    }
}
