// Stand-in for UnityEngine.SystemInfo (Unity engine): device identity of this machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string id;

        // Stable per machine: a SHA-1 of /etc/machine-id (or of the host name when that is missing).
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id != null) return id;
                string seed = null;
                try { if (File.Exists("/etc/machine-id")) seed = File.ReadAllText("/etc/machine-id").Trim(); } catch (IOException) { }
                if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName;
                return id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }

        public static string deviceName => Environment.MachineName;
    }
}
