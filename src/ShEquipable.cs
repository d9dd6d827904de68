/// <summary>
/// Shared equipable item data: a link to its client component, a grip, a movement speed factor and
/// a needItem flag.
/// </summary>
public class ShEquipable : ShItem
{
    public ClEquipable clEquipable;

    public bool needItem = false;
    public Grip grip;
    public float moveSpeed = 1;
}
