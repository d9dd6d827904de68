/// <summary>
/// Integer hitbox IDs: body is zero and head is one.
/// </summary>
public static class HitboxIndex
{
    public const int
        Body = 0, Head = 1;
}
