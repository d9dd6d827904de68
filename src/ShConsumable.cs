/// <summary>
/// An item used up to add health and a boost to each player stat.
/// </summary>
public class ShConsumable : ShItem
{
    public float healthBoost;
    public float[] statBoost = new float[4];
}
