// Stand-in for the UniLocalNotification plugin: notifications are kept in a list, nothing is shown. See README.md.
using System.Collections.Generic;

public class UniLocalNotification
{
    static readonly List<KeyValuePair<System.DateTime, string>> registered = new List<KeyValuePair<System.DateTime, string>>();

    public static bool IsLocalNotificationInitialized
    {
        get { return true; }
    }

    public static void Register(int delaySeconds, string message, string title)
    {
        registered.Add(new KeyValuePair<System.DateTime, string>(System.DateTime.Now.AddSeconds(delaySeconds), message));
    }

    public static void CancelAll()
    {
        registered.Clear();
    }
}
