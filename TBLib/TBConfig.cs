using System;
using Microsoft.Extensions.Configuration;

namespace TBLib
{
    // TBConfig: the Configurations section of appsettings.json in the program's base directory
    public static class TBConfig
    {
        public static string GetConfigValue(string key)
        {
            IConfiguration config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .Build();
            return config.GetSection("Configurations")[key];
        }//GetConfigValue
    }//TBConfig
}
