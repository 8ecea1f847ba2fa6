// Stand-in for the Let's Tweet in Unity library (LetsTweetInUnity.API and its token responses). The library's callback
// delegates are the game's files in src/LetsTweetInUnity/, out of this project's reach, so API takes the same
// signatures as System.Action. Nobody is signed in to Twitter here: every token request
// calls back with failure. See README.md.
using System.Collections;
using UnityEngine;

namespace LetsTweetInUnity
{
    public class RequestTokenResponse
    {
        public string Token { get; set; }
    }

    public class AccessTokenResponse
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string UserId { get; set; }
        public string ScreenName { get; set; }
    }

    public static class API
    {
        public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, System.Action<bool, RequestTokenResponse> callback)
        {
            yield return null;
            if (callback != null) callback(false, null);
        }

        public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, System.Action<bool, AccessTokenResponse> callback)
        {
            yield return null;
            if (callback != null) callback(false, null);
        }

        /// <summary>There is no browser here; the request is only logged.</summary>
        public static void OpenAuthorizationPage(string requestToken)
        {
            Debug.Log("LetsTweetInUnity.API.OpenAuthorizationPage: no browser (token " + requestToken + ")");
        }
    }
}
