/*
 * Runs the PIN-based OAuth flow through LetsTweetInUnity and keeps the resulting user token in
 * PlayerPrefs. StartRequestPinCode must succeed before StartAuthPinCode, because the second needs
 * the stored request token; each reports back through the callback it was given. Start and a
 * successful access-token reply both copy the token and consumer values into the static
 * Twity.Oauth fields, which are shared with any other code using Twity. The static properties read
 * PlayerPrefs directly and need no instance.
 */
using UnityEngine;
using LetsTweetInUnity;
using System;

public class TwitterComponentHandler : MonoBehaviour
{
    public static string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
    public static string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";

    const string PLAYER_PREFS_TWITTER_USER_ID = "Twitter/UserID";
    const string PLAYER_PREFS_TWITTER_USER_SCREEN_NAME = "Twitter/UserScreenName";
    const string PLAYER_PREFS_TWITTER_USER_TOKEN = "Twitter/UserToken";
    const string PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET = "Twitter/UserTokenSecret";
    const string PLAYER_PREFS_TWITTER_TWEETED_IDS = "Twitter/TweetedIDs";
    /// <summary>
    /// Only a successful request-token reply sets this, and each new request clears it, so a PIN is
    /// always sent with the latest token.
    /// </summary>
    RequestTokenResponse requestTokenResponse = null;
    System.Action<bool> requestTokenCall = null;
    System.Action<bool, string, string> requestAuthPinCodeCall = null;
    AccessTokenResponse accessTokenResponse = null;

    /// <summary>
    /// True when both token and token secret are saved, whether or not they have been loaded into
    /// Twity.Oauth yet.
    /// </summary>
    public static bool isEnableAccessToken
    {
        get
        {
            string user_token = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN);
            string user_token_secret = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET);

            if (string.IsNullOrEmpty(user_token) || string.IsNullOrEmpty(user_token_secret))
            {
                return false;
            }

            return true;
        }
    }
    public static string ScreenName
    {
        get
        {
            string screenName = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME);
            if (string.IsNullOrEmpty(screenName))
            {
                // An empty name is reported as null, so callers test only one case.
                screenName = null;
            }

            return screenName;
        }
    }

    // Use this for initialization
    void Start()
    {
        accessTokenResponse = new AccessTokenResponse();
        accessTokenResponse.UserId = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_ID);
        accessTokenResponse.ScreenName = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME);
        accessTokenResponse.Token = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN);
        accessTokenResponse.TokenSecret = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET);

        // With no saved pair, Twity.Oauth is left as it was.
        if (string.IsNullOrEmpty(accessTokenResponse.Token) || string.IsNullOrEmpty(accessTokenResponse.TokenSecret))
        {
            accessTokenResponse = null;
        }
        else
        {
            Twity.Oauth.accessToken = accessTokenResponse.Token;
            Twity.Oauth.accessTokenSecret = accessTokenResponse.TokenSecret;
            Twity.Oauth.consumerKey = CONSUMER_KEY;
            Twity.Oauth.consumerSecret = CONSUMER_SECRET;
        }
    }

    public void StartRequestPinCode(System.Action<bool> call)
    {
        requestTokenResponse = null;
        requestTokenCall = call;
        // The coroutine runs on this component, so it stops if the GameObject is destroyed first.
        StartCoroutine(API.GetRequestToken(CONSUMER_KEY, CONSUMER_SECRET, OnRequestTokenCallback));
    }

    public void StartAuthPinCode(string pincode, System.Action<bool, string, string> call)
    {
        // Without a successful request-token reply, this fails at once with null user fields
        // instead of starting a request.
        if (requestTokenResponse == null)
        {
            if (call != null)
            {
                call(false, null, null);
            }
            return;
        }

        requestAuthPinCodeCall = call;
        StartCoroutine(API.GetAccessToken(CONSUMER_KEY, CONSUMER_SECRET,
                                                     requestTokenResponse.Token, pincode,
                                                     OnAccessTokenCallback));
    }

    private void OnRequestTokenCallback(bool success, RequestTokenResponse response)
    {
        if (requestTokenCall != null)
        {
            // The caller is told before the response is stored and the browser opened. On failure
            // requestTokenResponse stays null, so a later StartAuthPinCode fails immediately.
            requestTokenCall(success);
        }

        if (success)
        {
            string message = "OnRequestTokenCallback - succeeded";
            print(message);

            requestTokenResponse = response;
            API.OpenAuthorizationPage(response.Token);
        }
        else
        {
            print("OnRequestTokenCallback - failed.");
        }
    }

    /// <summary> コール B: ブラウザを開いた結果としてpinコードをゲットできて当該ログインIDでのトークンを獲得できる
    /// 成否を問わず随時requestAuthPinCodeCallを利用して情報返却
    /// </summary>
    private void OnAccessTokenCallback(bool success, AccessTokenResponse response)
    {
        if (success)
        {
            string message = "OnAccessTokenCallback - succeeded";
            message += "\n    UserId : " + response.UserId;
            message += "\n    ScreenName : " + response.ScreenName;
            print(message);

            accessTokenResponse = response;

            // These values survive restarts and are read back by Start and the static properties;
            // Save writes them out now.
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_ID, response.UserId);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME, response.ScreenName);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN, response.Token);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET, response.TokenSecret);
            PlayerPrefs.Save();

            Twity.Oauth.accessToken = accessTokenResponse.Token;
            Twity.Oauth.accessTokenSecret = accessTokenResponse.TokenSecret;
            Twity.Oauth.consumerKey = CONSUMER_KEY;
            Twity.Oauth.consumerSecret = CONSUMER_SECRET;

            // The caller is notified only after the values are saved and Twity is set up, so it
            // can use the token at once.
            if (requestAuthPinCodeCall != null)
            {
                requestAuthPinCodeCall(true, response.UserId, response.ScreenName);
            }
        }
        else
        {
            print("OnAccessTokenCallback - failed.");
            if (requestAuthPinCodeCall != null)
            {
                requestAuthPinCodeCall(false, null, null);
            }
        }
    }

}
