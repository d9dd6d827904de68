/// <summary>
/// Six menu kinds, from equipment and viewing to shopping, searching and trade.
/// </summary>
public enum MenuType
{
    Equipment, View, Shopping, Searching, Searched, Trade
}
