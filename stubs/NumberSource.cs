/// <summary>
/// Stand-in for the program's hidden number source. The real numbers are not decoded here: each
/// call returns its own argument, so buffers are 25 bytes, timeouts 11 ms and the checksum that
/// replaces 0x02 is 8.
/// </summary>
internal static class NumberSource
{
    public static int ew(int id)
    {
        return id;
    }
}
