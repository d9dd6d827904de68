using UnityEngine;

/// <summary>
/// A server with two joined players, Alice and Bob, five metres apart.
/// </summary>
public abstract class TwoPlayerTest
{
    protected GameMan gameMan;
    protected ProtocolClient alice, bob;
    protected ShPlayer a, b;

    protected void TwoPlayers()
    {
        gameMan = TestScene.Build(true, ProtocolClient.FreePort(), ProtocolClient.FreePort());
        a = TestScene.Join(gameMan, "Alice", out alice);
        b = TestScene.Join(gameMan, "Bob", out bob);
        a.svPlayer.PlaceHard(new Vector3(0f, 0f, 0f), Quaternion.identity);
        b.svPlayer.PlaceHard(new Vector3(0f, 0f, 5f), Quaternion.identity);
        float placed = Time.time;
        alice.Until(() => Time.time > placed + 0.5f);
    }

    protected static void Give(ShPlayer player, short index, int count)
    {
        player.playerInventory.TransferItem(DeltaInv.AddToMe, index, count, true);
    }

    /// <summary>
    /// The world entity of this prefab index on the server.
    /// </summary>
    protected ShEntity World(short index)
    {
        foreach (ShEntity e in gameMan.svNetMan.entities)
        {
            if (e.index == index) return e;
        }
        return null;
    }
}
