// Stand-in for the Android phone: starts EASYKASIR and runs typed commands from standard input.
using System;
using System.IO;
using AndroidHost;

var store = Path.Combine(Path.GetTempPath(), "easykasir-store");
Directory.CreateDirectory(store);
var phone = Phone.Start(Console.Out, store);
phone.Launch();
string line;
while ((line = Console.ReadLine()) != null && phone.Enter(line))
{
}
