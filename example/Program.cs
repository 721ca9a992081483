using System;
using System.IO;

/// <summary>
/// Starts the game as a device would: the boot scene, or the scene named on the command line, then
/// the commands read from standard input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		if (string.IsNullOrEmpty(dataPath))
			dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "spell-duel");
		UnityEngine.Debug.isDebugBuild = Environment.GetEnvironmentVariable("DEBUG_BUILD") == "1";
		string reportHost = Environment.GetEnvironmentVariable("REPORT_HOST");
		if (!string.IsNullOrEmpty(reportHost) && new Uri(reportHost).IsLoopback)
			Host.Reports = new ReportServer.ReportServer(reportHost);
		Host.Start(dataPath, args.Length > 0 ? args[0] : Host.BootScene);
		new Shell(Console.Out).Run(Console.In);
		return 0;
	}
}
