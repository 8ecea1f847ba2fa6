/*
 * A static wrapper around Firebase Remote Config. Initialize must run first: it registers local
 * defaults taken from Config and TwitterComponentHandler, and sets the initialization flag only
 * when SetDefaults succeeds. Fetch is a coroutine that requests fresh values, waits for the task,
 * activates the values and logs the fetch status. The getters return the current value for a key,
 * or false, 0 or null while the flag is unset.
 */
using System.Collections.Generic;
using Firebase.RemoteConfig;
using System;
using System.Threading.Tasks;
using System.Collections;
using UnityEngine;

public class dmFirebaseRemoteConfigUtility {

    //===============================================
    // 定数・定義
    //===============================================

    public const string TWITTER_CONSUME_KEY = "twitterConsumeKey";
    public const string TWITTER_CONSUME_SECRET = "twitterConsumeSecret";

    public const string REQUIRE_ASSETS = "requireAssets";

    // Firebase Remote Configキー
    public const string HOME_KEY = "home_android";
    public const string API_KEY = "api_android";
    public const string ASSET_KEY = "assets_android";
    public const string SPEC_KEY = "spec_android";
    public const string DEBUG_KEY = "debug_android";
    public const string TEST_KEY = "test_for_android";
    public const string VERSIONUP_KEY = "versionup_android";
    public const string MAINTENANCE_KEY = "maintenance_android";

    // サービス終了
    public const string SERVICE_CLOSE_KEY = "serviceClose";
    public const string REFUND_MESSAGE_KEY = "refundMessage";
    public const string CLOSE1_MESSAGE_KEY = "close1Message";
    public const string CLOSE2_MESSAGE_KEY = "close2Message";
    
    //===============================================
    // メンバ変数
    //===============================================
    private static volatile bool fetching = false;

    /// <summary>
    /// Only a successful Initialize sets this flag, and nothing clears it; it gates Fetch and every
    /// getter.
    /// </summary>
    private static bool initialization = false;
    


    public static bool IsInitializationSuccess {
        get { return initialization; }
    }

    //===============================================
    // パブリック関数
    //===============================================

    // FirebaseRemoteConfigパラメーターの初期化
    public static bool Initialize() {

        try {
            //------------------------------------------
            // デフォルトのパラメーター登録
            //------------------------------------------
            Dictionary<string, object> def_remote_config_parameters = new Dictionary<string, object>() {
                { ASSET_KEY, Config.Get().networkConfig.assetURL },
                { SPEC_KEY, Config.Get().networkConfig.specURL },
                { API_KEY, Config.Get().networkConfig.apiURL },
                { HOME_KEY, Config.Get().networkConfig.siteURL },

                { DEBUG_KEY, Config.Get().debugDisplay },

                { REQUIRE_ASSETS, Config.Get().requireAssetsString },

                { TWITTER_CONSUME_KEY, TwitterComponentHandler.CONSUMER_KEY },
                { TWITTER_CONSUME_SECRET, TwitterComponentHandler.CONSUMER_SECRET },
                
                { SERVICE_CLOSE_KEY, string.IsNullOrEmpty(Config.Get().close.status) ? "null" : Config.Get().close.status },
                { REFUND_MESSAGE_KEY, string.IsNullOrEmpty(Config.Get().close.refundMessage) ? "null" : Config.Get().close.refundMessage },
                { CLOSE1_MESSAGE_KEY, string.IsNullOrEmpty(Config.Get().close.close1Message) ? "null" : Config.Get().close.close1Message },
                { CLOSE2_MESSAGE_KEY, string.IsNullOrEmpty(Config.Get().close.close2Message) ? "null" : Config.Get().close.close2Message },


                { TEST_KEY, "local_default" },
            };
            // Empty close settings are stored as the text "null", so GetString returns "null" for
            // them until a fetched value replaces it.
            FirebaseRemoteConfig.SetDefaults( def_remote_config_parameters );

            initialization = true;
            return true;

        } catch( Firebase.InitializationException e ) {
            // Exceptions are logged and swallowed, which leaves initialization false, so later
            // reads return their defaults and Fetch does nothing.
            Debug.LogError( "FIREBASE INITIALIZATION EXCEPTION => " + e.InitResult + ", " + e.Message );
            Debug.LogError( e );
        } catch( Exception e ) {
            Debug.LogError( "UNKNOWN FIREBASE EXCEPTION => " + e );
        }

        return false;
    }

    //------------------------------------------
    // 取得
    //------------------------------------------
    public static IEnumerator Fetch() {
        if(!initialization) yield break;
 
        fetching = true;
        // A zero cache expiration asks Firebase to go to the server instead of reusing cached
        // values.
        var task = FirebaseRemoteConfig.FetchAsync( TimeSpan.FromMinutes(0) );
        // The continuation runs however the task ends, and FetchDone then releases the wait loop
        // below.
        task.ContinueWith( FetchDone );

        while (fetching) yield return null;

        // 成功した場合はフェッチした値を有効にする
        if (task.IsCompleted) {
            FirebaseRemoteConfig.ActivateFetched();
        }

        ConfigInfo info = FirebaseRemoteConfig.Info;

        // The task outcome is reported as Cancel, Fault, Completed or Unknown, checked in that
        // order, next to the last fetch status and the throttle end time.
        Debug.LogWarningFormat("Firebase.RemoteConfig => task:{5}, fetch:{0}, LastFetchStatus:{1}/{2}, ThrottledEndTime:{3}, Application.Version:[{4}]",
            info.FetchTime.ToString("yyyy/MM/dd hh:mm:ss"), info.LastFetchStatus, info.LastFetchFailureReason,
            info.ThrottledEndTime.ToString("yyyy/MM/dd hh:mm:ss"),
            Application.version,
            task.IsCanceled ? "Cancel" : (task.IsFaulted ? "Fault" : (task.IsCompleted ? "Completed" : "Unknown")));

        // TEST_KEY shows whether values came from the server or from the "local_default"
        // registered in Initialize.
        Debug.LogWarningFormat("test => {0}", dmFirebaseRemoteConfigUtility.GetString(TEST_KEY));
    }

    static private void FetchDone(Task task) {
        fetching = false;
    }
    
    public static bool GetBoolean(string key, string configNamespace=null) {
        if(!initialization) return false;
        var a = FirebaseRemoteConfig.GetValue(key, configNamespace);
        // Source tells whether the value came from a fetch, a registered default or the static
        // fallback.
        Debug.LogFormat("GetBoolean({0}, {1}) => {2}(source:{3})", key, (configNamespace==null)?"null":configNamespace, a.BooleanValue, a.Source);
        return a.BooleanValue;
    }
    public static long GetNumber(string key, string configNamespace=null) {
        if(!initialization) return 0;
        var a = FirebaseRemoteConfig.GetValue(key, configNamespace);
        Debug.LogFormat("GetNumber({0}, {1}) => {2}(source:{3})", key, (configNamespace==null)?"null":configNamespace, a.LongValue, a.Source);
        return a.LongValue;
    }
    public static string GetString(string key, string configNamespace=null) {
        if(!initialization) return null;
        var a = FirebaseRemoteConfig.GetValue(key, configNamespace);
        // The value of TWITTER_CONSUME_SECRET is logged as "***", but the real value is still
        // returned.
        Debug.LogFormat("GetString({0}, {1}) => {2}(source:{3})", key, (configNamespace==null)?"null":configNamespace, (key == TWITTER_CONSUME_SECRET) ? "***" : a.StringValue, a.Source);
        return a.StringValue;
    }
}
