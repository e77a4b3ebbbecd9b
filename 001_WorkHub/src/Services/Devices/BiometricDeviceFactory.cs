using System;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Factory to create the correct device driver based on device type.
    /// Maps vendor names to driver families.
    /// To add new driver: implement IBiometricDevice, add case here.
    /// </summary>
    public static class BiometricDeviceFactory
    {
        /// <summary>
        /// Unknown is the first member, so default(DeviceFamily) is Unknown.
        /// </summary>
        public enum DeviceFamily { Unknown, ZK, Hikvision, Dahua, Suprema }

        public static DeviceFamily GetFamily(string deviceType)
        {
            // Null becomes empty, and case and surrounding spaces are ignored, so " zkteco " maps
            // like "ZKTECO". Null and empty fall through to Unknown.
            var dt = (deviceType ?? "").Trim().ToUpper();
            return dt switch
            {
                "ZKTECO" or "BIOMAX" or "ZK" or "ESSL" or "REALAND" or "GRANDING" => DeviceFamily.ZK,
                "HIKVISION" or "HIK" => DeviceFamily.Hikvision,
                "DAHUA" => DeviceFamily.Dahua,
                "SUPREMA" => DeviceFamily.Suprema,
                _ => DeviceFamily.Unknown
            };
        }

        /// <summary>
        /// Gets the template format used by this device family.
        /// </summary>
        public static string GetTemplateFormat(DeviceFamily family) => family switch
        {
            DeviceFamily.ZK => "ZK",
            DeviceFamily.Hikvision => "ANSI",
            DeviceFamily.Dahua => "Dahua",
            DeviceFamily.Suprema => "Suprema",
            _ => "Unknown"
        };

        public static IBiometricDevice Create(string deviceType)
        {
            // This uses the same normalization as GetFamily. Null or empty reaches the default arm
            // and throws NotSupportedException, whose message shows the raw input.
            var dt = (deviceType ?? "").Trim().ToUpper();
            // Suprema is recognized but throws NotImplementedException rather than
            // NotSupportedException.
            return dt switch
            {
                "ZKTECO" or "BIOMAX" or "ZK" or "ESSL" or "REALAND" or "GRANDING" => new ZKTecoDevice(),
                "HIKVISION" or "HIK" => new HikvisionDevice(),
                "DAHUA" => new DahuaDevice(),
                "BIOTIME" or "ZKBIOTIME" or "ZKBIO" => new ZKBioTimeDevice(),
                "SUPREMA" => throw new NotImplementedException("Suprema device coming soon"),
                _ => throw new NotSupportedException($"Device type '{deviceType}' is not supported. Supported: ZKTeco, eSSL, BioMax, Realand, Granding, Hikvision, Dahua, Suprema")
            };
        }

        /// <summary>
        /// Quick helper — creates AND connects. Returns null if connection fails.
        /// </summary>
        public static IBiometricDevice CreateAndConnect(string deviceType, string ip, int port,
            string username = "", string password = "")
        {
            // Any exception also yields null. This covers unsupported or unimplemented types
            // thrown by Create and failures inside Connect, so callers cannot tell these cases
            // apart.
            try
            {
                var device = Create(deviceType);
                if (device.Connect(ip, port, username, password))
                    return device;
                // Connect returned false, so the driver is released here, because the caller
                // receives only null and has no handle to dispose.
                device.Dispose();
                return null;
            }
            catch { return null; }
        }

        /// <summary>Returns list of supported device types for UI dropdowns.</summary>
        public static string[] GetSupportedTypes() => new[]
        {
            "ZKTeco", "eSSL", "BioMax", "Realand", "Granding",  // All use ZK protocol
            "Hikvision",
            "Dahua",
            "Suprema",
            "Anviz",
            "ZKBioTime"
        };

        /// <summary>
        /// Whether a given device type has a driver implemented.
        /// </summary>
        public static bool IsImplemented(string deviceType)
        {
            var dt = (deviceType ?? "").Trim().ToUpper();
            return dt switch
            {
                "ZKTECO" or "BIOMAX" or "ZK" or "ESSL" or "REALAND"
                or "BIOTIME" or "GRANDING" => true,
                "HIKVISION" or "ZKBIOTIME" or "HIK" => true,
                "DAHUA" => true,
                "ZKBIO" => true,
                _ => false
            };
        }

        /// <summary>
        /// Whether the device type needs username/password credentials.
        /// </summary>
        public static bool RequiresAuthentication(string deviceType)
        {
            // Matching is exact on the normalized value, and any other type returns false.
            var dt = (deviceType ?? "").Trim().ToUpper();
            return dt == "HIKVISION" || dt == "HIK" || dt == "DAHUA"
                || dt == "ZKBIOTIME" || dt == "ZKBIO" || dt == "BIOTIME"; // ZKBio/BioTime need user/pass
        }

        /// <summary>
        /// Default port for a device type (vendor-specific).
        /// </summary>
        public static int GetDefaultPort(string deviceType)
        {
            // Unrecognized, null or empty types get port 80.
            var dt = (deviceType ?? "").Trim().ToUpper();
            return dt switch
            {
                "ZKTECO" or "BIOMAX" or "ZK" or "ESSL" or "REALAND" or "GRANDING" => 4370,
                "HIKVISION" or "HIK" => 80,    // ISAPI uses HTTP port
                "DAHUA" => 80,     // CGI uses HTTP port
                "SUPREMA" => 51211,
                "BIOTIME" or "ZKBIOTIME" or "ZKBIO" => 1433, // SQL Server (ZKBioTime DB)
                _ => 80
            };
        }
    }
}
