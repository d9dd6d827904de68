using UnityEngine;

/// <summary>
/// Runs the game: -server for a dedicated server, no flag for a client (see HostSettings).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scene.Build(HostSettings.FromArguments(args));
        Engine.Run();
    }
}
