// Stand-in for Unity's Debug: logging to the console; errors and exceptions are also kept for tests to read.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Debug
{
	private static readonly List<string> loggedErrors = new List<string>();

	// Not Unity: the logged errors and exceptions since the start or the last ClearErrors, oldest first.
	public static string[] errors
	{
		get { lock (loggedErrors) return loggedErrors.ToArray(); }
	}

	// Not Unity: forgets the logged errors and exceptions.
	public static void ClearErrors()
	{
		lock (loggedErrors) loggedErrors.Clear();
	}

	public static void Log(object message)
	{
		Console.Out.WriteLine(ToText(message));
	}

	public static void LogWarning(object message)
	{
		Console.Out.WriteLine("Warning: " + ToText(message));
	}

	public static void LogError(object message)
	{
		AddError(ToText(message), "Error: " + ToText(message));
	}

	public static void LogException(Exception exception)
	{
		AddError(exception.GetType().FullName + ": " + exception.Message, "Exception: " + exception);
	}

	private static string ToText(object message)
	{
		return message == null ? "Null" : message.ToString();
	}

	private static void AddError(string text, string line)
	{
		lock (loggedErrors)
		{
			loggedErrors.Add(text);
			Console.Error.WriteLine(line);
		}
	}
}
