// Stand-in for a drive: run it, point the program's serial port at the printed pseudo-terminals or its Ethernet link at the printed address.
using DriveSimulator;

var ip = args.Length > 0 ? args[0] : "127.0.0.2";
using var standIn = new StandIn(ip);
Console.WriteLine($"Gen2 drive (Optibus ASCII, address {standIn.Gen2.Address}): {standIn.Gen2Line.PortName} (USB: {standIn.Gen2UsbLine.PortName})");
Console.WriteLine($"Gen3 drive (Modbus RTU / Optibus binary, address {standIn.Gen3.Address}): {standIn.Gen3Line.PortName}");
var stick = new Optistick { Drive = standIn.Gen2.Answer };
using var stickLine = new SerialLine(Optistick.TakeFrame, stick.Answer);
Console.WriteLine($"Optistick (Optibus ASCII, address {Optistick.Address}; its Bluetooth COM port, the Gen2 drive behind it): {stickLine.PortName}");
var display = new RemoteDisplay();
using var displayLine = new SerialLine(BootLoader.TakeRecord, display.Answer);
Console.WriteLine($"Remote display (OptiPort) in its boot loader: {displayLine.PortName}");
using var dongle = new BluegigaDongle(new OptistickSmart());
Console.WriteLine($"Bluegiga BLE dongle with an Optistick Smart in range: {dongle.PortName}");
standIn.Gen3.MapProcessData((1, 1), (1, 3));
Console.WriteLine($"Ethernet option: {ip}:{EthernetModule.Port} (UDP and TCP; process data: Gen3 parameters 1-01 and 1-03)");
Console.WriteLine("Ctrl+C stops.");
var done = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
done.Wait();
