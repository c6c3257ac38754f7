// Stands in for a fieldbus Ethernet module: run it on an address of a LAN interface and it answers scans, configuration, wink and EtherNet/IP requests from its own state.
using System.Net;

namespace FieldBusModule;

public static class Program
{
    /// <summary>
    /// Usage: FieldBusModule ADDRESS [hicp|shicp] [PASSWORD]. ADDRESS must be on a LAN interface
    /// (not loopback); the module answers until Ctrl+C.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !IPAddress.TryParse(args[0], out var address))
        {
            Console.Error.WriteLine("usage: FieldBusModule ADDRESS [hicp|shicp] [PASSWORD]");
            return 2;
        }

        var settings = new ModuleSettings
        {
            Secure = args.Length > 1 && args[1] == "shicp",
            Password = args.Length > 2 ? args[2] : "",
        };
        using var module = new ModuleStandIn(address, settings);
        module.Start();
        Console.WriteLine($"fieldbus module {settings.MacAddress} answering on {address} ({(settings.Secure ? "SHICP" : "HICP")}, EtherNet/IP)");
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        return 0;
    }
}
