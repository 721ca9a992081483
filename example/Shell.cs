using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reads the commands of the README, one a line, and runs them against the running game.
/// </summary>
public class Shell
{
	readonly TextWriter output;

	public Shell(TextWriter output) { this.output = output; }

	public void Run(TextReader input)
	{
		string line;
		while (!Application.isQuitting && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			if (line == "quit") break;
			Execute(line);
		}
	}

	public void Execute(string line)
	{
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "wait":
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				Show();
				break;
			default:
				output.WriteLine("Unknown command: " + line);
				break;
		}
	}

	void Show()
	{
		output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
	}
}
