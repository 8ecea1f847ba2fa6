// Stand-in for the Firebase Unity SDK's Firebase.Analytics (FirebaseAnalytics, Parameter): records nothing. See README.md.
namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
        }

        public Parameter(string parameterName, long parameterValue)
        {
        }

        public Parameter(string parameterName, double parameterValue)
        {
        }
    }

    /// <summary>
    /// All bodies here are empty; Firebase itself sends these events and properties to Analytics.
    /// </summary>
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }

        public static void SetUserProperty(string name, string property)
        {
        }
    }
}
