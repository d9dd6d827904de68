/// <summary>
/// Four consumable categories, valued zero through three in declaration order.
/// </summary>
public enum ConsumableIndex
{
    Food,
    Drink,
    Drug,
    Medical
}
