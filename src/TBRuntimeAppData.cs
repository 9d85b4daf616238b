/*
 * Loads runtime settings from a JSON file in a config folder and keeps a key-value store of
 * runtime facts about the process and machine. The config folder is under the executable's
 * directory when TBConfig "runasservice" is "yes", and under the current directory otherwise. The
 * constructor fills the store with the file version, machine name and machine id. Set, Get and
 * Clear manage the entries afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using TBLib;

namespace TBWebLib
{
    public class TBRuntimeAppData
    {
        /// <summary>
        /// Configuration stays null if anything fails while the file is being located or loaded.
        /// </summary>
        public IConfiguration Configuration { get; set; }

        public SortedList<string, string> Items = new SortedList<string, string>();

        public TBRuntimeAppData(IHostingEnvironment env)
        {
            try
            {
                string path = "";
                string runAsService = TBConfig.GetConfigValue("runasservice");
                // The comparison ignores case, so "YES" also counts; a missing setting means the
                // app is not running as a service.
                if (string.Compare("yes", runAsService, true) == 0)
                {
                    path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                }
                else
                {
                    path = Directory.GetCurrentDirectory();
                }

                string configFile = path + "/config/systemconfig."+ env.EnvironmentName + ".json";

                // An environment file such as systemconfig.Development.json wins when it exists.
                // Otherwise the generic systemconfig.json is used, and only the file name is kept
                // because SetBasePath supplies the folder.
                if (File.Exists(configFile)==true)
                {
                    configFile = "systemconfig." + env.EnvironmentName + ".json";
                }
                else
                {
                    configFile = "systemconfig.json";
                }    

                // optional is true, so a missing file gives an empty configuration rather than an
                // error. reloadOnChange picks up later edits to the file.
                var builder = new ConfigurationBuilder()
                    .SetBasePath(path + "/config")
                    .AddJsonFile(configFile, optional: true, reloadOnChange: true);
                Configuration = builder.Build();
            }
            catch (Exception ex)
            {
                // Load errors are logged and swallowed, so the version and machine entries below
                // are still filled in.
                TBLog.AddErrLog("TBRuntimeAppData()-->" + ex.Message);
            }

            FileVersionInfo cVersion = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            // The version is stored as major.minor.build, for example "1.4.0"; the revision part
            // is left out.
            Set("info:fileversion", string.Format("{0}.{1}.{2}",
                cVersion.FileMajorPart, cVersion.FileMinorPart,
                cVersion.FileBuildPart));

            TBComputerInfo cInfo = new TBComputerInfo();
            string machineId = cInfo.GetMachineID();

            Set("info:machinename", System.Environment.MachineName);
            Set("info:machineid", machineId);
        }//TBRuntimeAppData
      
        // Set
        public void Set(string key, string value)
        {
            // A null or empty key is ignored. An existing key has its value replaced, so each key
            // holds at most one value.
            if (string.IsNullOrEmpty(key) == true) return;

            string svalue;
            if (Items.TryGetValue(key, out svalue) == false)
            {
                Items.Add(key, value);
            }
            else
            {
                Items[key] = value;
            }
        }//Set

        // Get
        public string Get(string key)
        {
            // A missing key gives null instead of throwing.
            string value;
            Items.TryGetValue(key, out value);
            return value;
        }//Get

        // Clear
        public void Clear(string key)
        {
            string value;
            // Removing a key that does not exist does nothing.
            if (Items.TryGetValue(key, out value) == true)
            {
                Items.Remove(key);
            }
        }//Clear

    }//TBRuntimeAppData
}
