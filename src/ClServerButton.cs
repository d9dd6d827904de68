/*
 * A server-browser row that shows a server's name, player count, maximum and ping. The row is
 * ordered among its sibling rows by ascending ping. Joining connects the client network manager to
 * the server's address.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClServerButton : ClButton
{
    public Text serverNameLabel;
    public Text playersLabel;
    public Text maxLabel;
    public Text pingLabel;

    private ServerInfo serverInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        serverInfo = (ServerInfo)buttonInfo;

        serverNameLabel.text = serverInfo.serverName;
        playersLabel.text = serverInfo.players.ToString();
        maxLabel.text = serverInfo.max.ToString();
        pingLabel.text = serverInfo.ping.ToString();

        // The row goes before the first sibling row whose ping is greater than or equal to its
        // own. For example, siblings with pings 20, 45 and 80 and an own ping of 45 put this row
        // at position 1.
        int buttonIndex = 0;
        foreach (Transform sibling in buttonInfo.parent)
        {
            ClServerButton sibButton = sibling.GetComponent<ClServerButton>();
            if (sibButton && sibButton.serverInfo.ping >= serverInfo.ping)
            {
                break;
            }
            buttonIndex++;
        }
        buttonTransform.SetSiblingIndex(buttonIndex);
    }

    public void JoinServerAction()
    {
        buttonInfo.gameMan.clNetMan.ConnectToServer(serverInfo.address);
    }
}
