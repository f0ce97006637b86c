// Does Rhino's part in starting the AddPath OLP plug-in, and no more: loads the built plug-in assembly
// (TalveLix.dll, with AddPathLicense.dll and AddPathPostProcessor.dll beside it), creates its PlugIn
// subclass and calls its load as Rhino does, then runs the TalveLix command, printing what each step returns.
using System;
using System.IO;
using System.Reflection;
using Rhino;
using Rhino.PlugIns;

string folder = AppContext.BaseDirectory;
Assembly plugInAssembly = Assembly.LoadFrom(Path.Combine(folder, "TalveLix.dll"));
Console.WriteLine($"Plug-in assembly: {plugInAssembly.Location}");
foreach (string dependency in new[] { "AddPathLicense.dll", "AddPathPostProcessor.dll" })
    Console.WriteLine($"Beside it: {dependency} {(File.Exists(Path.Combine(folder, dependency)) ? "found" : "missing")}");

LoadReturnCode code = PlugIn.LoadPlugIn(plugInAssembly, out string errorMessage);
Console.WriteLine($"Load: {code}{(string.IsNullOrEmpty(errorMessage) ? "" : " - " + errorMessage)}");

// Runs whatever the load returned; only the load sets the exit code.
bool ran = RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "TalveLix");
Console.WriteLine($"Command TalveLix: {(ran ? "ran" : "not run")}");
return code == LoadReturnCode.Success ? 0 : 1;
