/// <summary>
/// Two road axes that pick which light phase an Intersection reports.
/// </summary>
public enum Direction
{
    Longitude,
    Latitude
}
