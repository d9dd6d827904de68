/*
 * Drives a traffic light from the shared World.time clock on a 15-second cycle, so every
 * intersection changes in step. GetIntersectionColor picks a LightColor for each Direction, and
 * UpdateLights applies both through ChangeColor, which uses the color as an index into serialized
 * per-color arrays.
 */
using UnityEngine;

public class Intersection : MonoBehaviour
{
    private static int cycleTime = 15;
    [SerializeField]
    private float[] offsetsRYG;
    [SerializeField]
    private Color[] colorsRYG;
    [SerializeField]
    private Light[] lonFlares;
    [SerializeField]
    private Light[] latFlares;

    public int GetIntersectionColor(Direction direction)
    {
        // With cycleTime 15, cycleTime / 2 is 7 by integer division: longitude is green 0–5,
        // yellow 6, red 7–14; latitude is red 0–6, green 7–13, yellow 14, so the two are never
        // green together.
        float cycleSecond = (int)World.time % cycleTime;
        if (direction == Direction.Longitude)
        {
            if (cycleSecond == (cycleTime / 2) - 1) return LightColor.Yellow;
            if (cycleSecond >= cycleTime / 2) return LightColor.Red;
            return LightColor.Green;
        }
        else
        {
            if (cycleSecond == cycleTime - 1) return LightColor.Yellow;
            if (cycleSecond < cycleTime / 2) return LightColor.Red;
            return LightColor.Green;
        }
    }

    public void UpdateLights()
    {
        ChangeColor(GetIntersectionColor(Direction.Longitude), lonFlares);
        ChangeColor(GetIntersectionColor(Direction.Latitude), latFlares);
    }

    /// <summary>
    /// The color value indexes colorsRYG and offsetsRYG, so both arrays must be in Red, Yellow,
    /// Green order; flares must be non-empty.
    /// </summary>
    private void ChangeColor(int color, Light[] flares)
    {
        Color targetColor = colorsRYG[color];
        // Only the first flare is compared, so when it already has the target color, the whole
        // group is left unchanged.
        if (flares[0].color != targetColor)
        {
            foreach (Light flare in flares)
            {
                flare.color = targetColor;
                Transform flareTransform = flare.transform;
                flareTransform.localPosition = new Vector3(0, offsetsRYG[color], flareTransform.localPosition.z);
            }
        }
    }
}
