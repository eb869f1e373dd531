using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Boots the game as Unity would: example [persistentDataPath] [--frames N] [--seconds S].
/// Runs the player loop until Application.Quit, Ctrl+C or the limit; the game's log goes to the
/// console.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		string root = FirstScene.FindRoot();
		string data = Path.Combine(root, "example", "data");
		int frames = 0;
		double seconds = 0;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length)
				frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
			else if (args[i] == "--seconds" && i + 1 < args.Length)
				seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
			else
				data = Path.GetFullPath(args[i]);
		}

		bool interrupted = false;
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; interrupted = true; };
		FirstScene.SetPaths(root, data);
		Console.WriteLine("[Example] dataPath " + Application.dataPath + ", persistentDataPath " + Application.persistentDataPath);
		using (FirstScene.StartServer())
		{
			FirstScene.Build();
			Host.Run(frames, seconds, () => interrupted);
			Application.Quit();
		}
		Console.WriteLine("[Example] stopped after " + Time.frameCount + " frames");
		return 0;
	}
}
