// Stand-in for the phone: starts the app and plays the touches typed on standard input, a line
// each, printing the screen after each one (see Phone.cs).
using System;
using System.Linq;
using Host;

int dataAt = Array.IndexOf(args, "--data");
string dataFolder = dataAt >= 0 ? args[dataAt + 1] : Phone.DefaultDataFolder;

var phone = new Phone(dataFolder, args.Contains("--clear-data"));
Console.Write(phone.Screen());

for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length == 0)
        continue;
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + line.Trim());
    Console.Write(phone.Do(line) ? phone.Screen() : "Can't follow: " + line.Trim() + Environment.NewLine);
}
