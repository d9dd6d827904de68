/// <summary>
/// An item worn in the slot of its type, adding its protection to the wearer's armour.
/// </summary>
public class ShWearable : ShItem
{
    public WearableType type;
    public float protection;

    public override void InitializeOnPlayer(ShPlayer player)
    {
        base.InitializeOnPlayer(player);
        player.RecalculateArmor();
    }
}
