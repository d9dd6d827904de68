/// <summary>
/// Byte movement modes with Normal as zero; the class has internal access.
/// </summary>
static class MoveMode
{
    public const byte Normal = 0, Slow = 1, Fast = 2;
}
