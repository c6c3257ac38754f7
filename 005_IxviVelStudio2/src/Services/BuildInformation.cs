/*
 * Reads a build timestamp from a text resource embedded in the executing assembly and exposes it
 * as BuildDateTime. The constructor runs the extraction once and logs any failure instead of
 * throwing. A missing, unreadable or unparsable resource therefore leaves BuildDateTime at
 * default(DateTime).
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelsaBex.Logging;

namespace IxviVelStudio2.Services
{
    public class BuildInformation : IBuildInformation
    {
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<BuildInformation>();

        public BuildInformation()
        {
            try
            {
                BuildDateTime = ExtractBuildDateTime();
            }
            catch (Exception e)
            {
                Log.LogError(e, "Could not get build date");
            }
        }

        public DateTime BuildDateTime { get; }

        private static DateTime ExtractBuildDateTime()
        {
            var userIdAssembly = Assembly.GetExecutingAssembly();
            var resourceNames = userIdAssembly.GetManifestResourceNames();
            // The match is by substring, not exact name, and the first matching name in manifest
            // order is taken.
            var resourceName = resourceNames.FirstOrDefault(x => x.Contains("BuildDate.txt"));

            if (string.IsNullOrEmpty(resourceName))
            {
                throw new FileNotFoundException("BuildDate.txt resource not found.");
            }

            using Stream? stream = userIdAssembly.GetManifestResourceStream(resourceName);

            if (stream == null)
            {
                throw new FileNotFoundException($"Could not find or load the resource stream for {resourceName}.");
            }

            using StreamReader reader = new StreamReader(stream);
            string dateString = reader.ReadToEnd();
            // TryParse uses the current culture, so the same resource text can parse to different
            // dates, or fail, on machines with other date settings.
            if (!DateTime.TryParse(dateString, out DateTime result))
            {
                throw new FormatException($"The content of {resourceName} is not a valid DateTime format.");
            }

            return result;
        }
    }
}
