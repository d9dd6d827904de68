/*
 * A player-list row that shows a player's ID and username, in yellow for the local player. It
 * offers kick and ban actions, which are sent to the server by player ID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClPlayerButton : ClButton
{
    public Text IDLabel;
    public Text nameLabel;

    public PlayerInfo playerInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        playerInfo = (PlayerInfo)buttonInfo;

        IDLabel.text = playerInfo.player.ID.ToString();
        nameLabel.text = playerInfo.player.username;     

        // Compares player references to detect the local player.
        if (playerInfo.player == playerInfo.gameMan.clNetMan.myPlayer)
        {
            IDLabel.color = Color.yellow;
            nameLabel.color = Color.yellow;
        }
    }

    public bool AdminTest()
    {
        // Admin actions appear only for an admin who is viewing someone other than themselves.
        return (buttonInfo.gameMan.clNetMan.myPlayer.admin && playerInfo.player != buttonInfo.gameMan.clNetMan.myPlayer);
    }

    public void KickPlayerAction()
    {
        // The kick and ban requests carry only the target's ID.
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.KickPlayer, playerInfo.player.ID);
    }

    public void BanPlayerAction()
    {
        buttonInfo.gameMan.clNetMan.SendToServer(Channel.Reliable, SvPacket.BanPlayer, playerInfo.player.ID);
    }
}
