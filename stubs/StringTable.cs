/// <summary>
/// Stand-in for the program's hidden string table. The real texts are not decoded here: each id
/// returns a placeholder that names it, such as "[12429]", so the screen shows where each text
/// stands and input can match the expected values.
/// </summary>
internal static class StringTable
{
    public static string es(int id)
    {
        return "[" + id + "]";
    }
}
