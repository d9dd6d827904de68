// Stand-in for Unity's Application: the data folder and the quit request.
using System;
using System.IO;

namespace UnityEngine;

public static class Application
{
	// The folder named by GAME_DATA_PATH, else one under the user's local application data; created on first use.
	public static string persistentDataPath
	{
		get
		{
			string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			if (string.IsNullOrEmpty(path))
			{
				string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
				if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
				path = Path.Combine(root, "CityGame");
			}
			path = Path.GetFullPath(path);
			Directory.CreateDirectory(path);
			return path;
		}
	}

	// Not Unity: true once Quit was called; Engine.Run stops and Engine.Reset clears it.
	public static bool isQuitting { get; internal set; }

	public static void Quit()
	{
		isQuitting = true;
	}
}
