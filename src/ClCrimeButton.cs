/*
 * A crime-list row that shows an offense's crime name, time limit, jail time and fine. Its details
 * action reports how long ago the offense was committed and how long it has until it expires.
 * Every time value is a count of seconds turned into text through TimeSpan.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class ClCrimeButton : ClButton
{
    public Text crimeLabel;
    public Text expirationLabel;
    public Text fineLabel;
    public Text jailtimeLabel;

    [System.NonSerialized]
    public CrimeInfo crimeInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        crimeInfo = (CrimeInfo)buttonInfo;

        ShOffense offense = crimeInfo.offense;
        CrimeType crime = offense.GetCrime();

        crimeLabel.text = crime.crimeName;

        // Minutes and Seconds, the minutes counting the hours too: 3725 seconds shows as "62:05".
        TimeSpan timeSpan = TimeSpan.FromSeconds(crime.timeLimit);
        expirationLabel.text = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);

        timeSpan = TimeSpan.FromSeconds(crime.jailtime);
        // Jail time uses the same minutes:seconds format, with hours folded into the minutes.
        jailtimeLabel.text = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);

        fineLabel.text = crime.fine.ToString();
    }

    public void ViewDetailsAction()
    {
        ShOffense offense = crimeInfo.offense;
        // The elapsed time is the crime's limit minus the time left. For example, a limit of 600
        // with 150 left gives 450 seconds, shown as 00:07:30.
        TimeSpan timeSpan = TimeSpan.FromSeconds(offense.GetCrime().timeLimit - offense.GetTimeLeft());
        // TimeSpan.Hours drops whole days, so an interval of 25 hours shows as 01:00:00.
        string timetext = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        buttonInfo.gameMan.UI.ShowGameMessage("Commited " + timetext + " ago");

        timeSpan = TimeSpan.FromSeconds(offense.GetTimeLeft());
        timetext = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        buttonInfo.gameMan.UI.ShowGameMessage("Expires in " + timetext + " (if not arrested)");  
    }
}
