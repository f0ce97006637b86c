/*
 * Defines a serializable license record and the routines that store it on disk, load it back and
 * judge it on the current machine. A license is built from owner, machine ID, type and dates, then
 * written with BinaryFormatter. Reading it back passes only known type names through a binder,
 * then runs the machine-ID and expiry checks that fill the two non-serialized status fields. The
 * machine ID joins CPU, baseboard and BIOS identifiers read through WMI. Expiry of timed license
 * types is judged against time fetched over NTP, and a separate helper reorders license-key
 * characters by a digit pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AddPathLicenseSpace
{
    #region License and Serialization
    
    /// <summary>
    /// Structure to hold the license.
    /// </summary>
    [Serializable]
    public class AddPathLicense
    {
        #region Class properties

        private readonly DateTime issueTime;
        public DateTime IssueTime { get { return issueTime; } }

        private readonly DateTime expiryTime;
        public DateTime ExpiryTime { get { return expiryTime; } }

        private readonly string owner;
        public string Owner { get { return owner; } }

        private readonly EnumClass.AddPathLicenseType licenseType;
        public EnumClass.AddPathLicenseType LicenseType { get { return licenseType; } }

        /// <summary>
        /// Not written to the file, so a freshly deserialized instance holds false here until
        /// CheckValidity runs.
        /// </summary>
        [NonSerialized]private bool isValid;
        public bool IsValid { get { return isValid; } }

        /// <summary>
        /// Also not serialized: after deserialization it holds the enum's zero value,
        /// InternetConnectionError, until CheckExpiration overwrites it.
        /// </summary>
        [NonSerialized]private EnumClass.ExpirationCheckResult expirationCheck;
        public EnumClass.ExpirationCheckResult ExpirationCheck { get { return expirationCheck; } }

        /// <summary>
        /// Must equal GetUniqueId() on this machine character for character for CheckPCId to pass.
        /// </summary>
        private readonly string uniquePCId;
        public string UniquePCId { get { return uniquePCId; } }

        #endregion

        #region Constructor

        public AddPathLicense(string ownerName, string uniqueID, EnumClass.AddPathLicenseType type, DateTime issue, DateTime expiration)
        {
            licenseType = type;
            uniquePCId = uniqueID;
            owner = ownerName;
            issueTime = issue;
            // Only timed license types keep the given expiration; every other type gets
            // DateTime.MaxValue, so the comparison in CheckExpiration can never find it past due.
            if (IsOnTimer())
            {
                expiryTime = expiration;
            }
            else
            {
                expiryTime = DateTime.MaxValue;
            }
            // A license built in memory starts as invalid and expired; the checks that change
            // these fields run only inside ReadLicenseFileSerialization.
            isValid = false;
            expirationCheck = EnumClass.ExpirationCheckResult.Expired;
        }

        #endregion

        #region License checks

        /// <summary>
        /// Checks if license type has an expiration date.
        /// </summary>
        /// <returns>License type has an expiration date.</returns>
        public bool IsOnTimer()
        {
            // Eight types are timed; any type not listed, including values outside the enum, is
            // treated as having no expiry.
            return licenseType == EnumClass.AddPathLicenseType.Evaluation || 
                licenseType == EnumClass.AddPathLicenseType.EvaluationPlus ||
                licenseType == EnumClass.AddPathLicenseType.Lite || 
                licenseType == EnumClass.AddPathLicenseType.WindingEval ||
                licenseType == EnumClass.AddPathLicenseType.Trial ||
                licenseType == EnumClass.AddPathLicenseType.CustomerTrial ||
                licenseType == EnumClass.AddPathLicenseType.Client_Trial ||
                licenseType == EnumClass.AddPathLicenseType.ProfessionalTrial;
        }

        /// <summary>
        /// Verifies that the license is valid on this PC - PC IDs are the same. 
        /// </summary>
        /// <returns>PC IDs are the same.</returns>
        private bool CheckPCId()
        {
            // Recomputes the hardware ID on each call, so a changed CPU, baseboard or BIOS
            // identifier, or a WMI query that fails and contributes an empty string, makes the
            // comparison fail.
            return GetUniqueId() == uniquePCId;
        }

        /// <summary>
        /// Checks if the license file is valid.
        /// </summary>
        private void CheckValidity()
        {
            // Check Unique PC ID.
            isValid = CheckPCId();
        }

        /// <summary>
        /// Checks the expiration time of the license.
        /// </summary>
        private void CheckExpiration()
        {
            //License is not expired by default. 
            expirationCheck = EnumClass.ExpirationCheckResult.NotExpired;

            //If it has an expiration date.
            if (IsOnTimer())
            {
                DateTime systemTime;

                //Get system time from the Internet, local time could be modified by user.
                if (!GetInternetTime(out systemTime))
                {
                    // An unreachable time server is reported apart from Expired, so callers can
                    // tell a failed check from a lapsed license; the expiry comparison is skipped.
                    expirationCheck = EnumClass.ExpirationCheckResult.InternetConnectionError;
                    return;
                }

                //Compare system time from the internet, with license expiry time.
                if (DateTime.Compare(systemTime, ExpiryTime) > 0)
                {
                    // Only a strictly later time counts, so a network time equal to ExpiryTime
                    // leaves NotExpired. DateTime.Compare compares ticks and ignores Kind, so
                    // ExpiryTime is expected in local time to match the converted network time.
                    expirationCheck = EnumClass.ExpirationCheckResult.Expired;
                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Converts AddPathLicenseType to string.
        /// </summary>
        /// <param name="type">Type of License.</param>
        /// <returns>Title of License type</returns>
        public static string LicenseTypeToString(EnumClass.AddPathLicenseType type)
        {
            // Values outside the enum, such as (AddPathLicenseType)99, fall to the default and
            // return "Unknown".
            switch (type)
            {
                case EnumClass.AddPathLicenseType.Evaluation:
                    return "Evaluation";
                case EnumClass.AddPathLicenseType.Professional:
                    return "Professional";
                case EnumClass.AddPathLicenseType.Lite:
                    return "Lite";
                case EnumClass.AddPathLicenseType.Development:
                    return "Development";
                case EnumClass.AddPathLicenseType.Educational:
                    return "Educational";
                case EnumClass.AddPathLicenseType.ProfessionalPlus:
                    return "Professional Plus";
                case EnumClass.AddPathLicenseType.EvaluationPlus:
                    return "Evaluation Plus";
                case EnumClass.AddPathLicenseType.WindingPro:
                    return "Professional (Winding)";
                case EnumClass.AddPathLicenseType.WindingEval:
                    return "Evaluation (Winding)";
                case EnumClass.AddPathLicenseType.Standard:
                    return "Standard";
                case EnumClass.AddPathLicenseType.Trial:
                    return "Trial";
                case EnumClass.AddPathLicenseType.StandardPlus:
                    return "Standard Plus";
                case EnumClass.AddPathLicenseType.CustomerTrial:
                    return "Customer Trial";
                case EnumClass.AddPathLicenseType.Client_Trial:
                    return "Client Trial";
                case EnumClass.AddPathLicenseType.TalveLix:
                    return "TalveLix";
                case EnumClass.AddPathLicenseType.TalveLixSuperUser:
                    return "TalveLix Super User";
                case EnumClass.AddPathLicenseType.TalveLixDemo:
                    return "TalveLix Demo";
                case EnumClass.AddPathLicenseType.ExportPost:
                    return "Export Post";
                case EnumClass.AddPathLicenseType.InspectionPost:
                    return "Inspection Post";
                case EnumClass.AddPathLicenseType.CenterlinePost:
                    return "Centerline Post";
                case EnumClass.AddPathLicenseType.CenterlinePostExportPost:
                    return "Centerline Post + Export Post";
                case EnumClass.AddPathLicenseType.Centerline:
                    return "Centerline";
                case EnumClass.AddPathLicenseType.ProfessionalAnnual:
                    return "Professional (Annual)";
                case EnumClass.AddPathLicenseType.ProfessionalSubscription:
                    return "Professional (Subscription)";
                case EnumClass.AddPathLicenseType.ProfessionalTrial:
                    return "Professional (Trial)";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Time server asked for the internet time.
        /// </summary>
        public static string TimeServer = "time.windows.com";

        /// <summary>
        /// Get internet time from specific "time.windows.com" address.
        /// </summary>
        /// <param name="dateTime">DateTime output value.</param>
        /// <returns>Got internet time successfully.</returns>
        public static bool GetInternetTime(out DateTime dateTime)
        {
            // Set first so the out value is defined on every failure path; callers get MinValue
            // whenever false is returned.
            dateTime = DateTime.MinValue;
            try
            {
                // The same 48-byte buffer is the NTP request and, after Receive, the reply.
                var ntpData = new byte[48];
                ntpData[0] = 0x1B; //LeapIndicator = 0 (no warning), VersionNum = 3 (IPv4 only), Mode = 3 (client)

                // The name is resolved on each call and only the first address returned is used;
                // an empty list throws into the catch below.
                var addresses = Dns.GetHostEntry(TimeServer).AddressList;
                var ipEndPoint = new IPEndPoint(addresses[0], 123);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);
                    // The 3000 ms receive timeout makes a lost UDP reply throw instead of
                    // blocking, which ends in a false return.
                    socket.ReceiveTimeout = 3000;
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }
                
                // Bytes 40 to 47 of the reply hold the transmit timestamp: 32-bit seconds since
                // 1900, then a 32-bit binary fraction of a second, both big-endian.
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                // BitConverter reads in host byte order, so on a little-endian host the bytes must
                // be reversed to recover the network values.
                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // The fraction is scaled by 1000/2^32, so 0x80000000 gives 500 ms, and
                // 3,900,000,000 seconds with that fraction yields 3,900,000,000,500 ms. The
                // arithmetic is in ulong, so fraction times 1000 (at most about 4.3e12) does not
                // overflow.
                var milliseconds = intPart * 1000 + fractPart * 1000 / 0x100000000L;

                //**UTC** time
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                // Converted to local time, so callers compare it with local DateTime values.
                dateTime = networkDateTime.ToLocalTime();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Reverses the four bytes of the low 32 bits, so 0x11223344 becomes 0x44332211; bits above
        /// 32 are masked away.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// Reads the license from the negotiated path.
        /// </summary>
        public static bool ReadLicenseFileSerialization(ref AddPathLicense license, string path)
        {
            // Cleared first, so a failure while opening the file or deserializing leaves the
            // caller with null.
            license = null;
            try
            {
                //Deserialize
                var deserializer = new BinaryFormatter();
                // The binder is consulted for each type name in the stream; any name not on its
                // list throws, and this method turns that into a false return.
                deserializer.Binder = new LicenseBinder();
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                // A file whose root object is another allowed type, such as a string, fails this
                // cast and also returns false.
                license = (AddPathLicense)deserializer.Deserialize(fileStream);
                fileStream.Close();
                
                //Check validity
                license.CheckValidity();
                // Both checks must run here because the status fields are not stored in the file.
                // CheckExpiration may resolve and contact the time server, so loading a timed
                // license can wait on the network.
                license.CheckExpiration();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Restricts deserialization to the types a license file holds.
        /// </summary>
        private sealed class LicenseBinder : SerializationBinder
        {
            /// <summary>
            /// Matched by FullName only and the assembly name passed in is ignored, so a matching
            /// type name from any assembly binds to these types.
            /// </summary>
            private static readonly Type[] AllowedTypes =
            {
                typeof(AddPathLicense),
                typeof(EnumClass.AddPathLicenseType),
                typeof(EnumClass.ExpirationCheckResult),
                typeof(DateTime),
                typeof(string)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type allowedType in AllowedTypes)
                {
                    if (allowedType.FullName == typeName)
                    {
                        return allowedType;
                    }
                }

                throw new SerializationException("Unexpected type in license file.");
            }
        }

        /// <summary>
        /// Writes the license file to negotiated path.
        /// </summary>
        public static bool WriteLicenseFileSerialization(AddPathLicense license, string path)
        {
            try
            {
                //Serialize
                var serializer = new BinaryFormatter();
                // FileMode.Create truncates an existing file at path; the formatter skips isValid
                // and expirationCheck.
                var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                serializer.Serialize(fileStream, license);
                fileStream.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Get Unique ID
        /// <summary>
        /// Gets a unique ID from CPU, motherboard and BIOS.
        /// </summary>
        private static string GetUniqueId()
        {
            string uniqueId = "";
            
            GetProcessorId(out string processorId);
            GetMotherboardId(out string motherboardId);
            GetBIOSId(out string biosId);
            
            // Joined in a fixed order (CPU, baseboard, BIOS) with no separator. A failed lookup
            // contributes an empty string, and the success flags are not consulted.
            uniqueId += processorId + motherboardId + biosId;

            return uniqueId;
        }

        /// <summary>
        /// Gets the processor ID (CPU serial number).
        /// </summary>
        /// <param name="id">Processor ID (CPU serial number).</param>
        /// <returns>Gets the processor ID successfully.</returns>
        private static bool GetProcessorId(out string id)
        {
            // Stays empty if the query fails or returns no instances.
            id = "";
            try
            {
                var managementClass = new System.Management.ManagementClass("Win32_processor");
                var managementObjectCollection = managementClass.GetInstances();

                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    // With several processor instances each iteration overwrites id, so the last
                    // one's value is kept; dashes are stripped.
                    id = managementObject.Properties["processorID"].Value.ToString()
                        .Replace("-", string.Empty);
                }

                managementClass.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the motherboard ID (serial number).
        /// </summary>
        /// <param name="id">Motherboard ID (motherboard serial number).</param>
        /// <returns>Gets the motherboard ID successfully.</returns>
        private static bool GetMotherboardId(out string id)
        {
            id = "";
            try
            {
                var managementClass = new System.Management.ManagementClass("Win32_BaseBoard");
                var managementObjectCollection = managementClass.GetInstances();

                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    // As with the processor, the last baseboard instance wins and dashes are
                    // removed.
                    id = managementObject.Properties["SerialNumber"].Value.ToString().Replace("-", string.Empty);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the BIOS ID (BIOS serial number).
        /// </summary>
        /// <param name="id">BIOS ID (BIOS serial number).</param>
        /// <returns>Gets the BIOS ID successfully.</returns>
        private static bool GetBIOSId(out string id)
        {
            id = "";
            try
            {
                var managementClass = new System.Management.ManagementClass("Win32_BIOS");
                var managementObjectCollection = managementClass.GetInstances();

                foreach (System.Management.ManagementObject managementObject in managementObjectCollection)
                {
                    // The last BIOS instance's serial is kept, with dashes removed.
                    id = managementObject.Properties["SerialNumber"].Value.ToString()
                        .Replace("-", string.Empty);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region License key generate

        /// <summary>
        /// Undoes a character permutation. Dashes are removed from both inputs, and each pattern
        /// character becomes a number by subtracting 48, so '7' gives 7. Position i is then swapped
        /// with position patternList[i], from the last pattern entry to the first. Example: pattern
        /// "21" and key "ABC" give the list [2,1]; i=1 swaps position 1 with itself, i=0 swaps 0
        /// and 2, producing "CBA".
        /// </summary>
        public static void UnscrambleKey(string pattern, string scrambledKey, out string key)
        {
            scrambledKey = scrambledKey.Replace("-", string.Empty);
            pattern = pattern.Replace("-", string.Empty);

            key = scrambledKey;
            char[] charArr = scrambledKey.ToCharArray();

            char[] patternArr = pattern.ToCharArray();
            var patternList = new List<int>();

            foreach (char c in patternArr)
            {
                patternList.Add(Convert.ToInt32(c) - 48);
            }

            // Each swap is its own inverse, so running them in reverse order undoes the same swaps
            // done forward. The pattern may not be longer than the key and each digit must index
            // into it, or the array access throws; key positions past the pattern length move only
            // when some digit targets them.
            for (var i = patternList.Count - 1; i >= 0; i--)
            {
                int j = patternList[i];

                char t = charArr[i];
                charArr[i] = charArr[j];
                charArr[j] = t;
            }

            key = new string(charArr);
        }
        #endregion
    }
    #endregion

    public static class EnumClass
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, and the formatter stores the
        /// numeric value, so inserting or reordering members changes how existing license files are
        /// read.
        /// </summary>
        public enum AddPathLicenseType : int
        {
            Evaluation,
            Professional,
            Lite,
            Development,
            Educational,
            ProfessionalPlus,
            EvaluationPlus,
            WindingPro,
            WindingEval,
            Standard,
            Trial,
            StandardPlus,
            CustomerTrial,
            Client_Trial,
            TalveLix,
            TalveLixSuperUser,
            TalveLixDemo,
            ExportPost,
            InspectionPost,
            CenterlinePost,
            CenterlinePostExportPost,
            Centerline,
            ProfessionalAnnual,
            ProfessionalSubscription,
            ProfessionalTrial,
        }
        
        public enum ExpirationCheckResult : int
        {
            InternetConnectionError,
            NotExpired,
            Expired,
            /// <summary>
            /// An alias with the same value, 0, as InternetConnectionError, so the two cannot be
            /// told apart at run time; 0 is also what a deserialized license holds before
            /// CheckExpiration runs.
            /// </summary>
            TimeCheckFailed = InternetConnectionError
        }
    }
}
