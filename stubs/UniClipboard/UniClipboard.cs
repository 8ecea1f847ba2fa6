// Stand-in for the UniClipboard plugin: there is no system clipboard, so nothing is copied. See README.md.
public class UniClipboard
{
    public static void SetText(string str)
    {
    }
}
