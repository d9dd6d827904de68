/// <summary>
/// Abstract client base for usable equipables; it adds no members to ClEquipable.
/// </summary>
public abstract class ClUsable : ClEquipable
{

}
