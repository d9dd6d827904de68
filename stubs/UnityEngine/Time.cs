// Stand-in for Unity's Time: the game and real clocks, advanced by Engine.Step.
namespace UnityEngine;

public static class Time
{
	// Kept in double so long runs do not lose precision; Unity exposes floats.
	internal static double gameTime;
	internal static double fixedGameTime;
	internal static double unscaledClock;
	internal static float frameDelta;
	internal static int frames;
	internal static bool inFixedStep;

	// Inside FixedUpdate these are fixedTime and fixedDeltaTime, as in Unity.
	public static float time { get { return (float)timeAsDouble; } }
	public static double timeAsDouble { get { return inFixedStep ? fixedGameTime : gameTime; } }
	public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }

	public static float fixedDeltaTime { get; set; } = 0.02f;
	public static float timeScale { get; set; } = 1f;
	public static int frameCount { get { return frames; } }

	internal static void Reset()
	{
		gameTime = 0;
		fixedGameTime = 0;
		unscaledClock = 0;
		frameDelta = 0f;
		frames = 0;
		inFixedStep = false;
		timeScale = 1f;
		fixedDeltaTime = 0.02f;
	}
}
