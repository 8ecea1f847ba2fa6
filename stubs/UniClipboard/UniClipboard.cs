// Stand-in for the UniClipboard plugin: a clipboard kept in memory (no system clipboard). See README.md.
public class UniClipboard
{
    static string text = string.Empty;

    public static void SetText(string str)
    {
        text = str ?? string.Empty;
    }

    public static string GetText()
    {
        return text;
    }
}
