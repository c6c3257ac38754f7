using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FieldBus;
using FieldBus.Modules;
using FieldBusModule;
using Xunit;

namespace BelsaBex.Tests.FieldBus
{
    /// <summary>
    /// The LAN the module tests need: the veth pair fbpc0 (this PC's card) and fbmod0 (where the
    /// module stand-in sits) that tests/run.sh makes inside its network namespace. Scans are limited to
    /// fbpc0, so nothing goes out on any other card.
    /// </summary>
    public sealed class ModuleLan : IDisposable
    {
        public const string PcCard = "fbpc0";
        public const string ModuleCard = "fbmod0";

        public ModuleLan(ModuleSettings settings)
        {
            Card = Module.ScanForNetworkInterfaceControllers().SingleOrDefault(n => n.Name == PcCard);
            Assert.True(Card != null, $"no card {PcCard}: the module tests run inside the network namespace that tests/run.sh makes");
            CardAddress = Ipv4(Card);
            var moduleCard = NetworkInterface.GetAllNetworkInterfaces().Single(n => n.Name == ModuleCard);
            StandIn = new ModuleStandIn(Ipv4(moduleCard), settings);
            StandIn.Start();
        }

        public NetworkInterface Card { get; }

        public IPAddress CardAddress { get; }

        public ModuleStandIn StandIn { get; }

        /// <summary>Another host address on the card's /24.</summary>
        public string Host(byte last)
        {
            var bytes = CardAddress.GetAddressBytes();
            bytes[3] = last;
            return new IPAddress(bytes).ToString();
        }

        /// <summary>Scans as IpConfigViewModel does: the chosen card, the modules through Module.DiscoveredModule.</summary>
        public async Task<List<Module>> ScanAsync(ModuleTypes types)
        {
            var found = new List<Module>();
            ModuleDiscovered handler = m => { lock (found) found.Add(m); };
            Module.DiscoveredModule += handler;
            try
            {
                await Module.ScanModulesAsync(types, Card.Id);
            }
            finally
            {
                Module.DiscoveredModule -= handler;
            }

            return found;
        }

        /// <summary>As ModuleViewModel applies settings: the clone taken before the edit reconfigures to the edited module.</summary>
        public static Task<FieldBusStatus> ApplyAsync<T>(T module, Action<T> edit) where T : Module
        {
            var original = (Module)module.Clone();
            edit(module);
            return Task.Run(() => original.ReconfigureModule(module));
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 40 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static IPAddress Ipv4(NetworkInterface card) =>
            card.GetIPProperties().UnicastAddresses.Select(u => u.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork);

        public void Dispose() => StandIn.Dispose();
    }

    [CollectionDefinition(nameof(ModuleLan), DisableParallelization = true)]
    public class ModuleLanCollection
    {
    }
}
