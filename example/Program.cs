// The phone's part for a person: starts the app through its launcher on the Device, prints the
// screen, reads a command, applies it, waits until the UI is idle and prints the screen again.
// Options: --data DIR (the phone's data folder), --set KEY=VALUE (a setting stored before the start).
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using Torlelia.Dorlavan.Droid;

var data = Path.Combine(Path.GetTempPath(), "dorlavan-phone");
var settings = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--data": data = args[i + 1]; break;
        case "--set":
            var pair = args[i + 1].Split('=', 2);
            settings[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            break;
        default:
            Console.Error.WriteLine("usage: example [--data DIR] [--set KEY=VALUE]...");
            return 1;
    }
}

using var device = new Device(Path.GetFullPath(data), settings);
device.Start(typeof(MainApplication));
while (true)
{
    Console.Write(device.Screen());
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    if (line.Trim().Length == 0) continue;
    Console.WriteLine();
    if (device.Do(line) is string error) Console.WriteLine("! " + error);
}
return 0;
