/*
 * Runs CheckRegistration against a registration file in the sandbox and checks that it refuses,
 * both with no file and with lines that do not match. The helper starts each call with one account
 * address, no lines read and licenseFound set to "No".
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PSTMigrator.Tests
{
    // The licence check stays in force: no key is made here; these only see it refuse.
    public class LicenceTests
    {
        static bool CheckRegistration(Sandbox box)
        {
            ProgramMembers.Set("registrationFilePath", box.File("registration.txt"));
            ProgramMembers.Set("registrationLines", new List<string>());
            ProgramMembers.Set("emailAddresses", new List<string> { "jane.doe@contoso.com" });
            ProgramMembers.Set("licenseFound", "No");
            return (bool)ProgramMembers.Call("CheckRegistration");
        }

        [Fact]
        public void WithoutALicenceFileRegistrationIsRefused()
        {
            using (var box = new Sandbox())
            {
                Assert.False(CheckRegistration(box));
                // The refusal is also stored as LicenseFound under pstFilesRegPath, the sandbox's
                // registry key, and written to the log.
                Assert.Equal("No", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ProgramMembers.Get<string>("pstFilesRegPath")).GetValue("LicenseFound"));
                Assert.Contains("Registration failed for enterprise.", File.ReadAllText(box.File("log.txt")));
            }
        }

        [Fact]
        public void LicenceLinesThatAreNotTheDomainsChecksumAreRefused()
        {
            using (var box = new Sandbox())
            {
                // Two lines that do not match the checksum; licenseFound must stay "No".
                File.WriteAllLines(box.File("registration.txt"), new[] { "0123456789abcdef0123456789abcdef", "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef" });
                Assert.False(CheckRegistration(box));
                Assert.Equal("No", ProgramMembers.Get<string>("licenseFound"));
            }
        }
    }
}
