/// <summary>
/// Eight wearable slots, head to hands, valued zero through seven.
/// </summary>
public enum WearableType
{
    Head, Face, Body, Back, Armor, Legs, Feet, Hands
}
