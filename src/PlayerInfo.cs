using UnityEngine;

/// <summary>
/// A player-list row: one player.
/// </summary>
public class PlayerInfo : ButtonInfo
{
    public ShPlayer player;

    public PlayerInfo(GameMan gameMan, Transform parent, ShPlayer player) : base(gameMan, parent)
    {
        this.player = player;
    }
}
