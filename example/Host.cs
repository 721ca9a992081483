using System;
using UnityEngine;

/// <summary>
/// The engine's part of a start: a fresh engine with the save folder, every scene builder
/// registered, scene loads printed, and the first scene loaded.
/// </summary>
public static class Host
{
	public const string BootScene = "Boot";

	public static void Start(string dataPath, string firstScene)
	{
		Prepare(dataPath);
		Engine.LoadSceneNow(firstScene);
	}

	/// <summary>A fresh engine with the save folder and every scene registered, nothing loaded yet.</summary>
	public static void Prepare(string dataPath)
	{
		Application.persistentDataPath = dataPath;
		Engine.Reset();
		Scenes.RegisterAll();
		Engine.SceneLoaded += name => Debug.output("Scene loaded: " + name);
		Engine.FrameEnded += PrintMessageBoxes;
		Engine.FrameEnded += PrintReports;
		reportsPrinted = 0;
	}

	/// <summary>The report server replacement the drawing reports go to, when one runs.</summary>
	public static ReportServer.ReportServer Reports;
	static int reportsPrinted;

	static void PrintReports()
	{
		if (Reports == null) return;
		var reports = Reports.Reports;
		for (; reportsPrinted < reports.Count; reportsPrinted++)
			Debug.output("Report received: " + string.Join(", ", System.Linq.Enumerable.Select(reports[reportsPrinted], kv => kv.Key + "=" + kv.Value)));
	}

	static string shownMessage;

	/// <summary>Prints a message box when it appears, with its buttons.</summary>
	static void PrintMessageBoxes()
	{
		string message = null;
		foreach (GameObject go in Engine.ActiveObjects())
		{
			UIMessageBoxContainer box = go.GetComponent<UIMessageBoxContainer>();
			if (box == null) continue;
			message = "Message box: " + box.bodyLabel.text + (box.yesButton.activeSelf ? " [Yes]" : "") + (box.noButton.activeSelf ? " [No]" : "");
		}
		if (message != null && message != shownMessage) Debug.output(message);
		shownMessage = message;
	}
}
