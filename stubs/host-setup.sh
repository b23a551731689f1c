#!/bin/sh
# Stand-in for the registry values Windows itself holds (the battery-meter flyout's preferred plans).
# Writes each personality's preferred plan (its own default scheme) through Mono's registry.
# Run as root (it writes the machine's registry) before the programs and the tests.
set -e
csharp -e '
var flyout = string.Format("{0}{1}{2}", @"SOFTWARE\", (IntPtr.Size == 8 ? @"Wow6432Node\" : ""), @"Microsoft\Windows\CurrentVersion\Applets\SysTray\BattMeter\Flyout");
var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(flyout);
foreach (var scheme in new[] { "381b4222-f694-41f0-9685-ff5bb260df2e", "8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c", "a1841308-3541-4fab-bc81-f71556f20b4a" })
    key.SetValue(scheme, scheme, Microsoft.Win32.RegistryValueKind.ExpandString);
key.Close();
'
