/// <summary>
/// Lists seven button kinds covering ownership, sale, purchase, disabled and equip states.
/// </summary>
public enum ButtonType
{ Mine, Others, Sellable, Buyable, Disabled, Unequipped, Equipped }
