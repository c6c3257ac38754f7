// Stand-in for the program's update server: run it, then set IXVIVEL_UPDATE_SERVER to the printed address.
using UpdateServer;

var folder = args.Length > 0 ? args[0] : ".";
var address = args.Length > 1 ? args[1] : "http://127.0.0.1:8765/";
using var server = new FolderServer(folder, address);
Console.WriteLine($"Serving {Path.GetFullPath(folder)} at {address}; Enter stops.");
Console.ReadLine();
