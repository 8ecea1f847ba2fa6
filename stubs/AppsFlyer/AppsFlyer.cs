// Stand-in for the AppsFlyer Unity SDK (AppsFlyer, AFInAppEvents): records nothing. See README.md.
using System.Collections.Generic;

public class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}

public class AFInAppEvents
{
    public const string PURCHASE = "af_purchase";
    public const string CONTENT_ID = "af_content_id";
    public const string CONTENT_TYPE = "af_content_type";
    public const string REVENUE = "af_revenue";
    public const string CURRENCY = "af_currency";
}
