/// <summary>
/// These are reserved connection id values.
/// </summary>
public static class Connection
{
    public const int Error = 0;
    /// <summary>
    /// Connection ID for Server-side hosts.
    /// </summary>
    public const int Serverside = -1;
}
