/// <summary>
/// Empty client component; its behavior, including the optional destroy effect, comes from
/// ClThrown.
/// </summary>
public class ClEffect : ClThrown {

}
