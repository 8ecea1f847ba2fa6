/*
 * Holds the app's startup settings (debug and GUID flags, the versionup and maintenance strings,
 * the requireAssets list and the Twitter credentials) and fills them from one of three sources.
 * ParseRemoteConfig reads remote-config keys, ParseNetworkConfig reads a network JSON object, and
 * Parse reads the shape that Write produces. Each loader also passes work to the nested
 * networkConfig, ncmbConfig and close objects. Each stops with false at the first failing step, so
 * fields assigned before that step keep their new values. The Twitter properties store nothing
 * here and read and write static fields of TwitterComponentHandler.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class ApplicationConfigs : ScriptableObject, JsonTool.IJsonConvetable {
	public bool debugDisplay;
	public bool putGuid;
        public string versionup;
        public string maintenance;

	public NetworkConfig networkConfig = new NetworkConfig ();
        public NcmbConfig ncmbConfig = new NcmbConfig();

        public List<string> requireAssets = new List<string>();

	/// <summary>
	/// The list starts with twelve scene paths, so it is already filled before any loader runs.
	/// </summary>
	public ApplicationConfigs(){
            requireAssets.Add("scene/scene_common");
            requireAssets.Add("scene/01000_mainmenu");
            requireAssets.Add("scene/02000_storyquest_list");
            requireAssets.Add("scene/02100_friendchoice");
            requireAssets.Add("scene/03900_quest");
            requireAssets.Add("scene/04100_party");
            requireAssets.Add("scene/04110_demonlist");
            requireAssets.Add("scene/04140_skilllist");
            requireAssets.Add("scene/06000_syoaku_syokan_top");
            requireAssets.Add("scene/06100_summon_anim");
            requireAssets.Add("scene/06200_summon_result");
            requireAssets.Add("scene/08200_mission_list");

            close = new Config.CloseStatus();
	}

	public string requireAssetsString{
		get{
			// The cast to object selects the Writer overload that takes a bare value, so the list
			// is written on its own and not as a keyed field.
			JsonTool.Writer writer = new JsonTool.Writer ();
			writer.Write ((object)requireAssets);
			return writer.ToString ();
		}
	}


        public Config.CloseStatus close = new Config.CloseStatus();

        /// <summary>
        /// The setter ignores null or empty input, so a blank value from any loader leaves the
        /// existing static key untouched. The getter reads that static directly, so every instance
        /// sees the same value.
        /// </summary>
        public string twitterConsumeKey
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    TwitterComponentHandler.CONSUMER_KEY = value;
                }
            }

            get
            {
                return TwitterComponentHandler.CONSUMER_KEY;
            }
        }

        /// <summary>
        /// Same rules as twitterConsumeKey: blank input is ignored, and the value is shared through
        /// a static field.
        /// </summary>
        public string twitterConsumeSecret
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    TwitterComponentHandler.CONSUMER_SECRET = value;
                }
            }

            get
            {
                return TwitterComponentHandler.CONSUMER_SECRET;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when remote-config initialisation did not succeed.
        /// </summary>
        public bool ParseRemoteConfig()
        {
            if (!dmFirebaseRemoteConfigUtility.IsInitializationSuccess)
            {
                return false;
            }


            // These three fields are assigned before the nested configs are parsed, so a later
            // false return still leaves them updated.
            this.debugDisplay = dmFirebaseRemoteConfigUtility.GetBoolean("debug_android");
            this.versionup = dmFirebaseRemoteConfigUtility.GetString("versionup_android");
            this.maintenance = dmFirebaseRemoteConfigUtility.GetString("maintenance_android");

            // An empty remote string becomes null, so callers can test these fields with a single
            // null check. For example, a versionup of "" ends as null.
            if (string.IsNullOrEmpty(this.versionup))
            {
                this.versionup = null;
            }

            if (string.IsNullOrEmpty(this.maintenance))
            {
                this.maintenance = null;
            }

            if (!this.networkConfig.ParseRemoteConfig())
            {
                return false;
            }

            if (!this.ncmbConfig.ParseRemoteConfig())
            {
                return false;
            }

            // The remote value is a JSON string that is parsed and then handed to
            // JsonTool.ParseList. A null value skips this step and keeps requireAssets as it was.
            string requireAssetsStr = dmFirebaseRemoteConfigUtility.GetString("requireAssets");

            if (requireAssetsStr != null)
            {
                JSONObject requireAssetsJson = new JSONObject(requireAssetsStr);
                if (!JsonTool.ParseList(requireAssetsJson, ref requireAssets))
                {
                    return false;
                }
            }

            // Blank remote values are dropped by the property setters rather than clearing the
            // keys.
            this.twitterConsumeKey = dmFirebaseRemoteConfigUtility.GetString("twitterConsumeKey");
            this.twitterConsumeSecret = dmFirebaseRemoteConfigUtility.GetString("twitterConsumeSecret");

            this.close.ParseRemoteConfig();

            return true;
        }

        public bool ParseNetworkConfig(JSONObject json)
	{
		// debugDisplay and putGuid are read into copies and written back only at the end, so any
		// false return leaves those two unchanged. versionup and maintenance are written in place
		// through ref. Example: if json has debugDisplay true but ncmbConfig fails, debugDisplay
		// keeps its old value.
		bool origin_debugDisplay = this.debugDisplay;
                bool origin_putGuid = this.putGuid;

		if (!json.IsObject) {
			return false;
		}

		if (json.HasField ("debugDisplay")) {
			if (!json.GetField (ref origin_debugDisplay, "debugDisplay")) {
				return false ;  
			}
		}

		if (json.HasField ("putGuid")) {
			if (!json.GetField (ref origin_putGuid, "putGuid")) {
				return false ;  
			}
		}

		if (json.HasField ("versionup")) {
			if (!json.GetField (ref this.versionup, "versionup")) {
				return false ;  
			}
		}

		if (json.HasField ("maintenance")) {
			if (!json.GetField (ref this.maintenance, "maintenance")) {
				return false ;  
			}
		}

		// The same top-level object goes to every nested parser, and each one reads its own keys
		// from it.
		if (!networkConfig.ParseNetworkConfig (json)) {
			return false;
		}
		if (!ncmbConfig.ParseNetworkConfig (json)) {
			return false;
		}

        if( !close.Parse( json)) {
			return false;
		}


		if (json.HasField ("requireAssets")) {
			if (!JsonTool.ParseList (json ["requireAssets"], ref requireAssets)) {
				return false;
			}
		}

		// Both Twitter fields must be present and readable, or neither is applied. Unlike the
		// other fields, a failure here does not make the method return false.
		if (json.HasField ("twitterConsumeKey") && json.HasField ("twitterConsumeSecret")) {
			string consumeKey = string.Empty;
			string consumeSecret = string.Empty;

			if (json.GetField (ref consumeKey, "twitterConsumeKey") && json.GetField (ref consumeSecret, "twitterConsumeSecret")) {
				this.twitterConsumeKey = consumeKey;
				this.twitterConsumeSecret = consumeSecret;
			}
		}

		this.debugDisplay = origin_debugDisplay;
		this.putGuid = origin_putGuid;

		if (string.IsNullOrEmpty (this.versionup)) {
			this.versionup = null;
		}

		if (string.IsNullOrEmpty (this.maintenance)) {
			this.maintenance = null;
		}

		return true;
	}

    /// <summary>
    /// Expects the layout Write emits: nested "networkConfig" and "ncmbConfig" objects, with
    /// close's fields at the top level.
    /// </summary>
    public bool Parse(JSONObject json)
	{
		if (!json.IsObject) {
			return false;
		}

		if (!networkConfig.Parse (json ["networkConfig"])) {
			return false;
		}

		if (!ncmbConfig.Parse (json ["ncmbConfig"])) {
			return false;
		}

        if( !close.Parse( json)) {
            return false;
		}

		// If GetField cannot read debugDisplay, it falls back to defaultDebugDisplay (false)
		// instead of failing. putGuid below falls back to false in the same way.
		if (!json.GetField(ref debugDisplay, "debugDisplay")) {
			debugDisplay = defaultDebugDisplay ();
		}

		if (!json.GetField (ref putGuid, "putGuid")) {
			putGuid = false;
		}


		if (json.HasField ("versionup")) {
			if (!json.GetField (ref this.versionup, "versionup")) {
				return false ;  
			}
		}

		if (json.HasField ("maintenance")) {
			if (!json.GetField (ref this.maintenance, "maintenance")) {
				return false ;  
			}
		}


		if (json.HasField ("requireAssets")) {
			if(!	JsonTool.ParseList( json["requireAssets"], ref requireAssets )){
				return false ;  
			}
		}

		if (string.IsNullOrEmpty (this.versionup)) {
			this.versionup = null;
		}

		if (string.IsNullOrEmpty (this.maintenance)) {
			this.maintenance = null;
		}

		// Same both-or-neither rule for the Twitter fields as in ParseNetworkConfig.
		if (json.HasField ("twitterConsumeKey") && json.HasField ("twitterConsumeSecret")) {
			string consumeKey = string.Empty;
			string consumeSecret = string.Empty;

			if (json.GetField (ref consumeKey, "twitterConsumeKey") && json.GetField (ref consumeSecret, "twitterConsumeSecret")) {
				this.twitterConsumeKey = consumeKey;
				this.twitterConsumeSecret = consumeSecret;
			}
		}

		return true;
	}

	// --------------------------------
	// JSON書き出し
	// --------------------------------
	public void Write (JsonTool.Writer writer)
	{
		// versionup, maintenance and the Twitter values are not written, so output from this
		// method carries only network, ncmb, flag, asset and close data.
		writer.BeginObject ();

		writer.Write ("networkConfig", networkConfig);
		writer.Write ("ncmbConfig", ncmbConfig);
		writer.Write ("debugDisplay", debugDisplay);
		writer.Write ("putGuid", putGuid);

		// A null or empty list is omitted. Parse then leaves requireAssets as it is, because it
		// reads that field only when present.
		if (requireAssets != null && requireAssets.Count > 0) {
			writer.Write ("requireAssets", requireAssets);
		}

		// WriteBody adds close's fields to this object without opening a nested one, which matches
		// close.Parse reading them from the top-level json.
		close.WriteBody( writer);
		writer.EndObject ();
	}



	bool defaultDebugDisplay(){
		return false;
	}


}
