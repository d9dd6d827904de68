/// <summary>
/// Empty shared component; all behavior comes from ShDamage and its bases.
/// </summary>
public class ShContact : ShDamage {
}
