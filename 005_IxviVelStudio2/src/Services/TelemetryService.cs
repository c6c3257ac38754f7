/*
 * Sends telemetry through an Application Insights TelemetryClient built from a connection string.
 * The client's context is stamped once with a fresh session id, the app version and name, and the
 * operating system caption. Exceptions are reported with the tail of the newest log file when one
 * can be read. Events carry the app name and version, and Exit flushes buffered items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using CommunityToolkit.Mvvm.Input;
using BelsaBex.Logging;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Resources.Branding;

namespace IxviVelStudio2.Services
{
    public class TelemetryService : ITelemetryService
    {
        public TelemetryClient Client{get;}
   
        
        public TelemetryService(string connectionString, IOSVersionHelper osVersionHelper)
        {
            var sendingTelemetryConfig = TelemetryConfiguration.CreateDefault();
            sendingTelemetryConfig.ConnectionString = connectionString; 
            
            Client = new TelemetryClient(sendingTelemetryConfig);
            // A new GUID per service instance, so each instance reports as a separate session.
            Client.Context.Session.Id = Guid.NewGuid().ToString();
            Client.Context.GlobalProperties["Version"] = IxviVelStudio2.Extensions.ApplicationExtensions.GetVersion().ToString();
            Client.Context.GlobalProperties["AppName"] = IxviVelStudio2.Resources.Branding.BrandStrings.AppName;
            Client.Context.Device.OperatingSystem = osVersionHelper.Caption;
        }

        public void TrackException(Exception ex)
        {
            string? logText=null;
            try
            {
                // Reading the log is best effort. A missing folder, no .txt files or a read error
                // leaves logText null, and the exception is still tracked without a log.
                var logDirInfo = new DirectoryInfo(OptiToolDirectories.LogFolderPath);
                var filesInfo = logDirInfo.GetFiles("*.txt");
                if (filesInfo.Length > 0)
                {
                    // Picks the .txt file with the latest LastWriteTime.
                    var fileInfo = filesInfo.OrderByDescending(f => f.LastWriteTime).First();

                    // FileShare.ReadWrite allows the open even while another writer still holds
                    // the file.
                    using (var fs = File.Open(fileInfo.FullName,
                               FileMode.Open,
                               FileAccess.Read,
                               FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        logText = sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                        
            }
            // The limit counts characters, not bytes. A 12000-character log keeps Substring(4000),
            // its last 8000 characters, while a shorter log is sent whole.
            var sizeInBytes = 8000;
            if (logText != null)
            {
                var shortLogText = logText.Length > sizeInBytes 
                    ? logText.Substring(logText.Length - sizeInBytes) 
                    : logText;

                Client.TrackException(ex, new Dictionary<string, string>
                {
                    {"AppName", BrandStrings.AppName},
                    {"AppVersion", ApplicationExtensions.GetVersion().ToString()},
                    {"Log", shortLogText}
                });
            }
            else
            {
                Client.TrackException(ex, new Dictionary<string, string>
                {
                    {"AppName", BrandStrings.AppName},
                    {"AppVersion", ApplicationExtensions.GetVersion().ToString()}

                });
            }
        }

       
        public void TrackEvent(string eventName)
        {
            Client.TrackEvent(eventName, new Dictionary<string, string>
            {
                {"AppName", BrandStrings.AppName},
                {"AppVersion", ApplicationExtensions.GetVersion().ToString()}

            });
        }

        /// <summary>
        /// Flush pushes buffered telemetry out, so items still in the buffer are sent before the
        /// app exits.
        /// </summary>
        public void Exit()
        {
            
            Client.Flush();
        }

        



    }
}
