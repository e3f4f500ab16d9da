// Stand-in for the Android Native plug-in's AndroidNativeUtility: settings pages print what they
// would open. Only the members the app's code calls are written.
using System;

public class AndroidNativeUtility
{
	public static void OpenSettingsPage(string action)
	{
		Console.WriteLine("[open settings] " + action);
	}
}
