using UnityEngine;
using Xunit;

public class IntersectionTests
{
    static Light[] Flares(GameObject parent, int count)
    {
        Light[] flares = new Light[count];
        for (int i = 0; i < count; i++)
        {
            GameObject flare = new GameObject("Flare");
            flare.transform.SetParent(parent.transform, false);
            flare.transform.localPosition = new Vector3(0f, 0f, i);
            flares[i] = flare.AddComponent<Light>();
        }
        return flares;
    }

    [Fact]
    public void LightsRunGreenYellowRedOppositeEachOtherOverACycle()
    {
        Engine.Reset();
        GameObject go = new GameObject("Intersection");
        Intersection intersection = go.AddComponent<Intersection>();
        Color[] colors = { Color.red, Color.yellow, Color.green };
        Light[] lon = Flares(go, 2);
        Light[] lat = Flares(go, 1);
        Scene.Set(intersection, "colorsRYG", colors);
        Scene.Set(intersection, "offsetsRYG", new float[] { 3f, 2f, 1f });
        Scene.Set(intersection, "lonFlares", lon);
        Scene.Set(intersection, "latFlares", lat);

        string lonPhases = "", latPhases = "";
        for (int second = 0; second < 15; second++)
        {
            World.time = 1440f * 3 + second + 0.5f;
            intersection.UpdateLights();
            lonPhases += "RYG"[System.Array.IndexOf(colors, lon[1].color)];
            latPhases += "RYG"[System.Array.IndexOf(colors, lat[0].color)];
            Assert.Equal(lon[0].color, lon[1].color);
            Assert.Equal(3f - System.Array.IndexOf(colors, lon[1].color), lon[1].transform.localPosition.y);
            Assert.Equal(1f, lon[1].transform.localPosition.z);
        }
        Assert.Equal("GGGGGGYRRRRRRRR", lonPhases);
        Assert.Equal("RRRRRRRGGGGGGGY", latPhases);
    }
}
