using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The heads-up display: stats, health and wanted stars; a label shows its object's name and value.
/// </summary>
public class HUD : MonoBehaviour
{
    [SerializeField]
    private GameMan gameMan;
    public Text[] statLabels;
    public Text healthLabel;
    public Text wantedLabel;

    public void UpdateStat(byte index, float value)
    {
        statLabels[index].text = statLabels[index].name + " " + value;
    }

    public void UpdateHUDAll()
    {
        healthLabel.text = healthLabel.name + " " + gameMan.clNetMan.myPlayer.health;
        UpdateWantedStars();
    }

    public void UpdateWantedStars()
    {
        wantedLabel.text = wantedLabel.name + " " + new string('*', gameMan.clNetMan.myPlayer.wantedLevel);
    }
}
