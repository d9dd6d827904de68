/// <summary>
/// Holds four static integer channel IDs that are not readonly and default to zero.
/// </summary>
public static class Channel
{
    public static int Reliable;
    public static int Unsequenced;
    public static int Unreliable;
    public static int Fragmented;
}
