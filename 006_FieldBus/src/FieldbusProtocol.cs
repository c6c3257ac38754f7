/*
 * Base for protocol scanners. It declares two abstract ScanAsync overloads, one with and one
 * without a network card IP, and a static DiscoveredModule event that subclasses raise through
 * OnModuleDiscovered and that Module.ScanModulesAsync relays.
 */
using FieldBus.Modules;

namespace FieldBus
{
    public abstract class FieldbusProtocol
    {
        public abstract System.Threading.Tasks.Task<FieldBusStatus> ScanAsync(string nicId);

        public abstract System.Threading.Tasks.Task<FieldBusStatus> ScanAsync(string nicId, System.Net.IPAddress nicIP);

        /// <summary>
        /// the max wait time in ms
        /// </summary>
        public static int TimeOut
        {
            get { return Module.Timeout; }
        }

        public static event ModuleDiscovered DiscoveredModule;

        protected virtual void OnModuleDiscovered(Module m)
        {
            if (DiscoveredModule != null)
                DiscoveredModule(m);
        }
    }
}
