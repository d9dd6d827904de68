/// <summary>
/// Empty shared component that inherits thrown-object physics from ShThrown.
/// </summary>
public class ShDamage : ShThrown {
}
