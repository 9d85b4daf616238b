using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TBLib
{
    // TBComputerInfo
    public class TBComputerInfo
    {
        // GetMachineID: the operating system's machine id, else one derived from the machine name
        public string GetMachineID()
        {
            foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                string id = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                if (id.Length > 0) return id;
            }
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            return Convert.ToHexString(hash, 0, 16).ToLower();
        }//GetMachineID
    }//TBComputerInfo
}
