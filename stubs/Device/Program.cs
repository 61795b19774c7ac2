// The start of the app on the Android stand-in: boots the phone, starts the app's MainLauncher
// activity and reads device commands on standard input (options: --lang en|pt, --data DIR).
using System;
using Android;

string language = "en", data = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--lang") { language = args[i + 1]; }
    if (args[i] == "--data") { data = args[i + 1]; }
}

using var device = new Device(typeof(AntiRupture.Droid.SplashActivity).Assembly, language, data);
Console.Write(device.Launch());
Console.Write(device.Idle());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim() == string.Empty) { continue; }
    try { Console.Write(device.Do(line)); }
    catch (ArgumentException e) { Console.WriteLine(e.Message); }
}
