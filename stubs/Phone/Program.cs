// The phone (a stand-in): starts the app's MainLauncher activity in the stand-in Android host, then
// runs the user's commands, one a line from standard input, printing the screen or what changed.
// Toasts, notifications and a crash print when they happen. It ends on quit, end of input, or the
// app killing its process.
using System;
using Android.App;

Host.Printed += Console.WriteLine;
Host.Ended += () => Environment.Exit(0);
Host.Start(typeof(LanraRio.Resource).Assembly);
Console.Write(Host.Execute("screen"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
	Console.Write(Host.Execute(line));
}
Environment.Exit(0);
