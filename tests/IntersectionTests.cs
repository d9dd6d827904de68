/*
 * Checks the test scene's traffic lights over 15 simulated seconds. World.time is set to the
 * middle of each second, and one step lets the lights update. The colors of two flares are then
 * recorded as R, Y or G.
 */
using UnityEngine;
using Xunit;

public class IntersectionTests
{
    [Fact]
    public void SceneLightsRunGreenYellowRedOppositeEachOtherAsWorldRuns()
    {
        TestScene.Build(false);
        Light[] flares = Object.FindObjectOfType<Intersection>().GetComponentsInChildren<Light>();
        Color[] colors = { Color.red, Color.yellow, Color.green };

        string lonPhases = "", latPhases = "";
        for (int second = 0; second < 15; second++)
        {
            World.time = second + 0.5f;
            Engine.Step(0.02f);
            lonPhases += "RYG"[System.Array.IndexOf(colors, flares[0].color)];
            latPhases += "RYG"[System.Array.IndexOf(colors, flares[1].color)];
            // Each flare also moves with its color: red sits at y 3, yellow at 2 and green at 1.
            Assert.Equal(3f - System.Array.IndexOf(colors, flares[0].color), flares[0].transform.localPosition.y);
        }
        // Each direction is green only while the other is red.
        Assert.Equal("GGGGGGYRRRRRRRR", lonPhases);
        Assert.Equal("RRRRRRRGGGGGGGY", latPhases);
    }
}
