/*
 * Checks how the page model base classes and the runtime app data read configuration and hold
 * state. Config builds an in-memory configuration from key/value pairs. The two nested pages exist
 * only to reach the base constructors with a page name. The host test writes config files into a
 * fresh temp folder and builds one host per environment. It then resolves the singleton from each
 * host and reads settings, info keys and user values back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TBWebLib.Tests
{
    public class PageTests
    {
        public static IConfiguration Config(params (string Key, string Value)[] items)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The indexer assigns rather than adds, so a repeated key keeps its last value instead
            // of throwing.
            foreach ((string key, string value) in items) data[key] = value;
            return new ConfigurationBuilder().AddInMemoryCollection(data).Build();
        }

        internal class ItemsPage : BasePageModel
        {
            public ItemsPage(IConfiguration configuration) : base("items", configuration) { }
        }

        /// <summary>
        /// Built on the other base class, so the same decimal setting can be shown to have no
        /// effect here.
        /// </summary>
        private class PlainPage : TBBasePageModel
        {
            public PlainPage(IConfiguration configuration) : base("plain", configuration) { }
        }

        [Fact]
        public void PageStateAndAnswers()
        {
            // The decimal place count comes from the "Configurations:decimal" key.
            ItemsPage page = new ItemsPage(Config(("ConnectionStrings:DefaultConnection", "Server=db"),
                ("Configurations:decimal", "3")));
            Assert.Equal("Server=db", page.DBConnectionString);
            Assert.Equal("3", page.AfterDecimal);
            Assert.False(page.Processed);
            page.ProcessFlag(true);
            page.SetErrorMessage("no stock");
            Assert.True(page.Processed);
            // Error text is stored with an "Error " prefix in the same status message that plain
            // status text uses.
            Assert.Equal("Error no stock", page.StatusMessage);
            page.ClearStatusMessage();
            Assert.Equal("", page.StatusMessage);
            // The OK result carries only a status, while the fail result adds the message.
            Assert.Equal("{\"status\":\"Ok\"}", JsonSerializer.Serialize(page.GetOKResult().Value));
            Assert.Equal("{\"status\":\"Fail\",\"message\":\"bad\"}", JsonSerializer.Serialize(page.GetFailResult("bad").Value));

            // With no decimal key, AfterDecimal falls back to "2".
            Assert.Equal("2", new ItemsPage(Config()).AfterDecimal);
            PlainPage plain = new PlainPage(Config(("Configurations:decimal", "3")));
            // PlainPage keeps "2" even though "3" is configured.
            Assert.Equal("2", plain.AfterDecimal);
            plain.SetStatusMessage("saved");
            Assert.Equal("saved", plain.StatusMessage);
            plain.SetErrorMessage("x");
            Assert.Equal("Error x", plain.StatusMessage);
        }

        [Fact]
        public void RuntimeAppDataFromHost()
        {
            // A GUID folder keeps parallel or repeated runs from sharing config files.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            File.WriteAllText(Path.Combine(dir, "config", "systemconfig.json"), "{\"site\":\"main\"}");
            File.WriteAllText(Path.Combine(dir, "config", "systemconfig.Staging.json"), "{\"site\":\"staging\"}");
            // The current directory and the content root both point at the folder that holds
            // config.
            Directory.SetCurrentDirectory(dir);

            TBRuntimeAppData Load(string environment)
            {
                WebApplicationBuilder builder = WebApplication.CreateBuilder(
                    new WebApplicationOptions { EnvironmentName = environment, ContentRootPath = dir });
                builder.Services.AddSingleton<TBRuntimeAppData>();
                return builder.Build().Services.GetRequiredService<TBRuntimeAppData>();
            }

            TBRuntimeAppData data = Load("Staging");
            // The Staging overlay overrides the base file, and Production, which has no overlay,
            // keeps the base value.
            Assert.Equal("staging", data.Configuration["site"]);
            Assert.Equal("main", Load("Production").Configuration["site"]);
            Assert.Equal(Environment.MachineName, data.Get("info:machinename"));
            Assert.False(string.IsNullOrEmpty(data.Get("info:machineid")));
            Assert.Matches(@"^\d+\.\d+\.\d+$", data.Get("info:fileversion"));

            // A second Set on the same key replaces the first, and Clear makes Get return null.
            data.Set("user:count", "1");
            data.Set("user:count", "2");
            Assert.Equal("2", data.Get("user:count"));
            data.Clear("user:count");
            Assert.Null(data.Get("user:count"));
        }
    }//PageTests
}
