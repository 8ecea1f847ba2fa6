// Stand-in for the Twity Twitter client (Twity.Oauth, Twity.Client, Twity.DataModels.Core). Nobody is signed in to
// Twitter here: every post and upload calls back with failure. See README.md.
using System.Collections;
using System.Collections.Generic;

namespace Twity
{
    public delegate void TwitterCallback(bool success, string response);

    public static class Oauth
    {
        public static string consumerKey;
        public static string consumerSecret;
        public static string accessToken;
        public static string accessTokenSecret;
    }

    public static class Client
    {
        public static IEnumerator Post(string APIPath, Dictionary<string, string> APIParams, TwitterCallback callback)
        {
            yield return null;
            if (callback != null) callback(false, "not signed in to Twitter: " + APIPath);
        }

        public static IEnumerator UploadMedia(string APIPath, byte[] data, TwitterCallback callback)
        {
            yield return null;
            if (callback != null) callback(false, "not signed in to Twitter: " + APIPath);
        }
    }
}

namespace Twity.DataModels.Core
{
    [System.Serializable]
    public class Tweet
    {
        public long id;
    }

    [System.Serializable]
    public class UploadMedia
    {
        public long media_id;
    }
}
