/// <summary>
/// A byte array of which only the first size bytes are used; it is sent as bytes and size.
/// </summary>
public class SizedArray
{
    public byte[] array;
    public int size;

    public SizedArray(byte[] array, int size)
    {
        this.array = array;
        this.size = size;
    }
}
