using UnityEngine;

/// <summary>
/// The heads-up display: stats and wanted stars.
/// </summary>
public class HUD : MonoBehaviour
{
    public void UpdateStat(byte index, float value)
    {
    }

    public void UpdateHUDAll()
    {
    }

    public void UpdateWantedStars()
    {
    }
}
