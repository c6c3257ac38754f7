/*
 * Abstract base shared by both module kinds, holding string-typed network settings, network card
 * details and web-page flags; each subclass supplies ReconfigureModule. The static
 * ScanModulesAsync starts one scan per requested protocol flag, relays
 * FieldbusProtocol.DiscoveredModule to Module.DiscoveredModule while they run, and detaches the
 * relay when all finish. ScanForNetworkInterfaceControllers lists usable network cards.
 * CheckWebPageAvailable probes the module's web page with a ping followed by an HTTP request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using FieldBus.Modules;
 
namespace FieldBus.Modules
{
    public abstract class Module : ICloneable
    {
        #region Public Methods

        public abstract FieldBusStatus ReconfigureModule(Module newModuleDetails);

        #endregion

        #region Public Properties

        public string IpAddress { get; set; }

        public string SubnetMask { get; set; }

        public string Gateway { get; set; }

        public string Dns1 { get; set; }

        public string Dns2 { get; set; }

        public string FieldBusModuleType { get; set; }

        public string HostName { get; set; }

        public int MaxHostNameLength { get; internal set; }

        public string MacAddress { get; set; }

        public bool? IsDhcpEnabled { get; set; }

        #endregion

        #region Extra Public Properties

        /// <summary>
        /// The network card facing the module. It is the card side in IP validation and the send
        /// route for HICP messages.
        /// </summary>
        public IPAddress NetworkCardAddress { get; set; }

        public string NetworkCardName { get; set; }

        private int WebPagePort { get; } = 80;

        public bool IsWinkable { get; set; }

        public bool IsWebPageAvailable { get; set; }

        /// <summary>
        /// Rebuilt from IpAddress on every read, always on port 80.
        /// </summary>
        public Uri WebLink => new Uri($"http://{IpAddress}:{WebPagePort}");

        #endregion

        public object Clone()
        {
            // MemberwiseClone is shallow, so reference members such as NetworkCardAddress are
            // shared with the copy.
            return (MemberwiseClone());
        }

        /// <summary>
        /// the max wait time in ms
        /// </summary>
        public static int Timeout
        {
            // 6000 ms; FieldbusProtocol.TimeOut returns this same value.
            get { return 6000; }
        }

        public static async Task ScanModulesAsync(ModuleTypes moduleTypesToScanFor, string nicId = "", IPAddress nicIP = null)
        {
            // The relay is attached before any scan starts and detached in finally. Discoveries
            // made during the scans are therefore forwarded, and the handler is removed even when
            // a scan throws. With no flags set, the task list is empty and WhenAll completes at
            // once.
            FieldbusProtocol.DiscoveredModule += FieldbusProtocol_DiscoveredModule;
            var taskList = new List<Task>();
            if (moduleTypesToScanFor.HasFlag(ModuleTypes.Hicp))
            {
                taskList.Add(HICPModule.ScanAsync(nicId));
            }

            if (moduleTypesToScanFor.HasFlag(ModuleTypes.EthernetIp))
            {
                taskList.Add(EthernetIPModule.ScanAsync(nicId,nicIP));
            }

            try
            {
                await Task.WhenAll(taskList);
            }
            finally
            {
                FieldbusProtocol.DiscoveredModule -= FieldbusProtocol_DiscoveredModule;
            }
        }

        public static async Task ScanModulesAsync(ModuleTypes moduleTypesToScanFor, string nicId = "")
        {
            await ScanModulesAsync(moduleTypesToScanFor, nicId, null);
        }

        private static void FieldbusProtocol_DiscoveredModule(Module module)
        {
            if (DiscoveredModule != null)
                DiscoveredModule(module);
        }

        public static event ModuleDiscovered DiscoveredModule;

        public static NetworkInterface[] ScanForNetworkInterfaceControllers()
        {
            var allNics = NetworkInterface.GetAllNetworkInterfaces();
            var eligibleNics = new List<NetworkInterface>();
            foreach (var nic in allNics)
            {
                if (nic.OperationalStatus != OperationalStatus.Up || !nic.SupportsMulticast)
                {
                    continue;
                }
                // An interface without IPv4 properties yields a null index, which never equals the
                // loopback index, so that interface is kept.
                var nicIndex = nic.GetIPProperties().GetIPv4Properties()?.Index;
                if (NetworkInterface.LoopbackInterfaceIndex == nicIndex)
                {
                    continue;
                }
                eligibleNics.Add(nic);
            }
            return (eligibleNics.ToArray());
        }

        internal bool CheckWebPageAvailable()
        {
            var pingService = new Ping();
            if (IpAddressHelper.ParseIpAddress(IpAddress, out var moduleIpAddress) != IpAddressValidationEnum.Valid)
            {
                return false;
            }

            if (moduleIpAddress.ToUInt() == 0)
            {
                return (false);
            }
            
            // The ping waits up to 250 ms, and any status other than Success means unavailable.
            var pingResult = pingService.Send(moduleIpAddress, 250);
            if (pingResult is not {Status: IPStatus.Success})
            {
                return false;
            }

            try
            {
                var httpClient = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(250) };
                // The call blocks on Result with a 250 ms timeout. Any completed response counts
                // as available, since its status code is not inspected.
                var response = httpClient.GetAsync(WebLink).Result;
            }
            catch
            {
                LoggingManager.LogDebug("Could not contact webpage");
                // When the request fails, an HICP module is still reported as available and every
                // other type is not.
                return this is HICPModule;
            }
            
            return (true);
        }
    }
}
