/*
 * Writes licences through the licence library's file serialization into a temporary folder and
 * reads them back. A licence bound to another machine keeps its owner and type but is not valid. A
 * timed licence whose time server is the loopback address gets a failed time check. A missing or
 * unreadable file reads as false, and each licence type maps to its own display name.
 */
using System;
using System.IO;
using AddPathLicenseSpace;
using Xunit;

namespace AddPath.Tests
{
    /// <summary>
    /// The licence library (AddPathLicense.dll): every licence here is issued for another PC, so none passes the check.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so the Guid gives each test its own
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addpath-license-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            // The recursive delete also removes the .apl files the test wrote.
            Directory.Delete(folder, true);
        }

        private AddPathLicense WriteAndRead(EnumClass.AddPathLicenseType type, out bool read)
        {
            // The file is named after the type, for example "Professional.apl", so calls for
            // different types write to different files.
            string path = Path.Combine(folder, type + ".apl");
            // The machine id differs from this machine, and expiry is 30 days after issue.
            var issued = new AddPathLicense("Owner", "ANOTHER-PC-0123", type, DateTime.Now, DateTime.Now.AddDays(30));
            Assert.True(AddPathLicense.WriteLicenseFileSerialization(issued, path));
            AddPathLicense license = null;
            // The licence starts as null and is filled through the ref argument; the method's
            // return value becomes read.
            read = AddPathLicense.ReadLicenseFileSerialization(ref license, path);
            return license;
        }

        [Fact]
        public void LicenseForAnotherPcIsReadBackAndRefused()
        {
            AddPathLicense license = WriteAndRead(EnumClass.AddPathLicenseType.Professional, out bool read);

            Assert.True(read);
            Assert.Equal("Owner", license.Owner);
            Assert.Equal(EnumClass.AddPathLicenseType.Professional, license.LicenseType);
            Assert.False(license.IsValid);
            // A licence refused for the machine is expected to report DateTime.MaxValue as its
            // expiry.
            Assert.Equal(DateTime.MaxValue, license.ExpiryTime);
        }

        [Fact]
        public void TimedLicenseFailsClosedWithoutTimeServer()
        {
            string server = AddPathLicense.TimeServer;
            // TimeServer is static, so the finally block restores it for later tests; the assembly
            // runs tests one at a time.
            AddPathLicense.TimeServer = "127.0.0.1";
            try
            {
                AddPathLicense license = WriteAndRead(EnumClass.AddPathLicenseType.Trial, out bool read);

                Assert.True(read);
                Assert.True(license.IsOnTimer());
                Assert.Equal(EnumClass.ExpirationCheckResult.TimeCheckFailed, license.ExpirationCheck);
                // Any result other than NotExpired counts as a refusal.
                Assert.NotEqual(EnumClass.ExpirationCheckResult.NotExpired, license.ExpirationCheck);
            }
            finally
            {
                AddPathLicense.TimeServer = server;
            }
        }

        [Fact]
        public void MissingOrCorruptFileIsRefused()
        {
            AddPathLicense license = null;
            // A missing file returns false and leaves the licence null.
            Assert.False(AddPathLicense.ReadLicenseFileSerialization(ref license, Path.Combine(folder, "none.apl")));
            Assert.Null(license);

            string corrupt = Path.Combine(folder, "corrupt.apl");
            File.WriteAllText(corrupt, "not a licence");
            Assert.False(AddPathLicense.ReadLicenseFileSerialization(ref license, corrupt));
        }

        [Fact]
        public void EveryLicenseTypeHasItsOwnName()
        {
            var names = new System.Collections.Generic.HashSet<string>();
            // Enum.GetValues visits every declared type; HashSet.Add returns false on a repeated
            // name, which is then shown as the message.
            foreach (EnumClass.AddPathLicenseType type in Enum.GetValues(typeof(EnumClass.AddPathLicenseType)))
            {
                string name = AddPathLicense.LicenseTypeToString(type);
                Assert.NotEqual("Unknown", name);
                Assert.True(names.Add(name), name);
            }
            Assert.Equal("Professional Plus", AddPathLicense.LicenseTypeToString(EnumClass.AddPathLicenseType.ProfessionalPlus));
        }
    }
}
