/*
 * Downloads, caches and hands out Unity AssetBundles and the prefabs, sprites, sounds and voices
 * inside them, through one shared instance from Get(). Every bundle is keyed by a normalized
 * prefix+bundle name: LoadBundle downloads it once and stores it in bundles, while the loading set
 * both caps concurrent downloads and makes a second request for the same name wait instead of
 * downloading twice. LoadPrefab, LoadAsset and LoadSprite build on LoadBundle, and the Get*
 * methods only read what is already loaded. Character loading walks element data in a fixed order
 * (attack, skills, buffs, model, evolution, paired circle, voices). AsyncLoadManager queues that
 * work, runs at most a few coroutines, and drains must-load items before delayed ones.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class dmBundleManager
{
    /// <summary>
    /// Inserted between the configured asset URL and the normalized bundle name when LoadBundle
    /// builds a download URL.
    /// </summary>
    public const string ASSET_PATH = "/android/";
    /// <summary>
    /// Upper bound on bundles downloading at once; LoadBundle waits while the loading set holds
    /// this many names.
    /// </summary>
    public const int MaxConnection = 5;

    /// <summary>
    /// Folder prefixes: callers pass one of these as prefix, and it is joined to the bundle name
    /// before the name is normalized.
    /// </summary>
    public const string MODEL         = "model/";
    public const string CHARA         = "chara/";
    public const string ITEM_ICON     = "itemicon/";

    public const string MASTERSKILL       = "masterskill/";
    public const string MASTERSKILL_ICON  = "mastericon/";
    public const string MASTERSKILL_DECK  = "masterdeck/";
    public const string ACTIVESKILL       = "activeskill/";

    public const string EFFECT        = "effect/";

    public const string VOICE    = "voice/";
    public const string FLOOR    = "floor/";
    public const string QUEST_ICON   = "questicon/";
    public const string SE       = "se/";
    public const string BGM      = "bgm/";
    public const string BGM_MENU = "bgm_menu";
    public const string BG       = "bg/";

    public const string SUMMON   = "";

    public const string TUTORIAL = "tutorial/";

    public const string SCENARIO = "scenario/";
    public const string SCENE  = "scene/";
    /// <summary>
    /// Used by LoadCommon as the bundle name under three prefixes, and by LoadBundle to exempt
    /// names containing it from old-version cache cleanup.
    /// </summary>
    public const string SCENARIO_BUNDLE = "common";

    public const string SCENARIO_ASSET  = "UtageSenarioProject_scenarios";

    public const string ANRI_ICON_BUNDLE = "d0000_anri_0/ic_d0000_anri_0_0.bundle";
    public const string ANRI_ICON_ASSET  = "ic_D0000_Anri_0_0";

    public const string ANRI_VOICESCRIPT_ID = "D0000_Anri_0";

    public const string BUFF_ICON_PREFIX = "effect/";
    public const string BUFF_ICON_BUNDLE = "bufficon";

    /// <summary>
    /// Callback for LoadBundle: prefix and name are echoed as the caller passed them, not
    /// normalized; bundle is null and result false on a download error, and message then holds the
    /// error text.
    /// </summary>
    public delegate void Completed(string prefix, string name, AssetBundle bundle, bool result, string message);

    /// <summary>
    /// Created lazily by Get and never reset, so all callers share the same caches.
    /// </summary>
    private static dmBundleManager instance_;

    /// <summary>
    /// One dmVoice per voiceid, shared by every character with that id; filled by LoadVoiceSub and
    /// GetVoice, emptied by ClearVoice and ClearAll.
    /// </summary>
    private Dictionary<string, dmVoice>  voiceset = new Dictionary<string, dmVoice>();

    /// <summary>
    /// Loaded bundles keyed by normalized name, e.g. prefix "model/" with bundle "/a" is stored as
    /// "model/a".
    /// </summary>
    private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Normalized names whose download is in flight; entries are added just before the request and
    /// removed as soon as it returns, on success or failure.
    /// </summary>
    private HashSet<string>                 loading = new HashSet<string>();

    /// <summary>
    /// Prefab cache: normalized bundle name to prefab name to loaded GameObject; ClearBundle drops
    /// a bundle's inner map along with the bundle.
    /// </summary>
    private Dictionary<string, Dictionary<string, GameObject> > prefabs = new Dictionary< string, Dictionary<string, GameObject> >();

    /// <summary>
    /// あんりの差分テクスチャバンドル名取得
    /// </summary>
    /// <param name="facial">表情名(ex:"smile")</param>
    /// <returns>バンドル名文字列</returns>
    public static string ANRI_GRAPHIC_BUNDLE(string facial){
        // Only the facial part of the bundle path is lowercased, while ANRI_GRAPHIC_ASSET keeps
        // its case, so "Smile" gives a bundle ending "_smile.bundle" but an asset ending "_Smile";
        // a null facial throws here.
        return "d0000_anri_0/gp_d0000_anri_0_0_" + facial.ToLower() + ".bundle";
    }

    /// <summary>
    /// あんりの差分テクスチャアセット名取得
    /// </summary>
    /// <param name="facial">表情名(ex:"smile")</param>
    /// <returns>アセット名文字列</returns>
    public static string ANRI_GRAPHIC_ASSET(string facial){
        return "gp_D0000_Anri_0_0_" + facial;
    }

    /// <summary>
    /// あんりのボイス演出：クエストクリア時のボイス演出をランダム取得
    /// </summary>
    public static string ANRI_WIN_VOICESCRIPT_SITUATION {
        get {
            // Float Random.Range includes both ends, so values from 0.5 up to 1.0 give "Win1" and
            // the rest give "Win2", close to an even split.
            return Random.Range(0.0f, 1.0f) >= 0.5f ? "Win1" : "Win2";
        }
    }

    /// <summary>
    /// あんりのボイス演出：ショップ入場ボイス演出をランダム取得
    /// </summary>
    public static string ANRI_SHOP_VOICESCRIPT_SITUATION{
        get {
            // Integer Random.Range excludes the upper bound, so number is 1 to 8, giving "Shop1"
            // to "Shop8".
            int number = Random.Range(1, 9);
            return "Shop" + number.ToString();
        }
    }

    /// <summary>
    /// あんりのボイス演出：特訓会場入場ボイス演出をランダム取得
    /// </summary>
    public static string ANRI_TRAINING_VOICESCRIPT_SITUATION{
        get {
            // Same exclusive upper bound: "Training1" to "Training12".
            int number = Random.Range(1, 13);
            return "Training" + number.ToString();
        }
    }

    /// <summary>
    /// One entry for LoadList: a null prefab means only the bundle is loaded; otherwise the named
    /// prefab inside it is loaded and cached as well.
    /// </summary>
    public struct Item
    {
        public string prefix;
        public string bundle;
        public string prefab;
        public Item(string prefix, string bundle, string prefab)
        {
            this.prefix = prefix;
            this.bundle = bundle;
            this.prefab = prefab;
        }

        public override string ToString()
        {
            return "prefix:" + prefix + ", bundle:" + bundle + ", prefab:" + prefab;
        }
    }

    /// <summary>
    /// Callback for LoadPrefab; obj is null when the bundle failed, when prefab was null, or when
    /// the asset was not a GameObject.
    /// </summary>
    public delegate void PrefabLoaded(string prefix, string bundle, string prefab, GameObject obj);

    public dmBundleManager()
    {
    }

    /// <summary>
    /// Not guarded against concurrent callers; it relies on being called from Unity's main thread.
    /// </summary>
    public static dmBundleManager Get()
    {
        if (instance_ == null)
        {
            instance_ = new dmBundleManager();
        }
        return instance_;
    }

    /// <summary>
    /// Walks every buff number named by the abilities and loads the buff's resources one at a time;
    /// unknown numbers and buffs already flagged as loaded are skipped, so repeat calls are cheap.
    /// </summary>
    public IEnumerator LoadBuffResource(List<dmAbilityData> abilities)
    {
        foreach (dmAbilityData ability in abilities)
        {
            if (ability.addbuffset != null)
            {
                foreach (int buffno in ability.addbuffset)
                {
                    dmBuffData buff = dmBuffDataSet.Get().Find(buffno);
                    if (buff != null && !buff.isLoadedResource)
                        yield return buff.LoadResource();
                }
            }
        }
    }

    /// <summary>
    /// Loads the shared bundle under MODEL, EFFECT and FLOOR in sequence; all three are attempted
    /// even if one fails, and call gets (true, null) only when none failed.
    /// </summary>
    public IEnumerator LoadCommon(System.Action<bool, string> call = null)
    {
        // Each failing callback overwrites res, so after two failures call receives only the last
        // error message.
        string res = null;
        yield return dmBundleManager.Get().LoadBundle(MODEL, SCENARIO_BUNDLE, delegate(string prefix, string name, AssetBundle bundle, bool result, string message) {
            if ( !result ) res = message;
        });
        yield return dmBundleManager.Get().LoadBundle(EFFECT, SCENARIO_BUNDLE, delegate(string prefix, string name, AssetBundle bundle, bool result, string message) {
            if ( !result ) res = message;
        });
        yield return dmBundleManager.Get().LoadBundle(FLOOR, SCENARIO_BUNDLE, delegate(string prefix, string name, AssetBundle bundle, bool result, string message) {
            if ( !result ) res = message;
        });
        if ( call != null ){
            call(res == null, res);
        }
    }

    /// <summary>
    /// Matches the three LoadBundle calls in LoadCommon, so callers can size progress displays;
    /// keep both in step.
    /// </summary>
    public int LoadCommonFileCount
    {
        get{ return 3; }
    }

    public IEnumerator LoadCharaModel(dmCharacter chara, bool loadActiveSkill = false, bool loadRealtimeEvolve = false, bool loadQuestVoice = false)
    {
        // Passes a LoadCharaSkillAndAttack enumerator that runs after the element model, so the
        // character's own skills and attack sound can reuse clips already set on the element's
        // data.
        yield return LoadCharaModelSub(chara.elem, chara.maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, null, LoadCharaSkillAndAttack(chara, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice));
    }

    public IEnumerator LoadCharaModel(dmElementData spec, int maten = 0, bool loadActiveSkill = false, bool loadRealtimeEvolve = false, bool loadQuestVoice = false)
    {
        // Loads only element data; no per-character skill or attack pass follows.
        yield return LoadCharaModelSub(spec, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, null, null);
    }

    /// <summary>
    /// Shared entry for direct and queued loads: asyncLoadData is null for direct calls, and when
    /// set, nested evolution and voice loads are pushed onto the manager's queues instead of being
    /// awaited here.
    /// </summary>
    private IEnumerator LoadCharaModelSub(dmElementData spec, int maten, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice, AsyncLoadData asyncLoadData, IEnumerator call)
    {
        // A circle element with a nonzero creatureNo is swapped for the element of that number
        // when one exists, so the creature's assets load instead; otherwise the circle itself is
        // used.
        if (spec.type == dmElementData.ElementType.Circle && spec.circle != null && spec.circle.creatureNo != 0)
        {
            dmElementData fromcreatureno = dmElementDataSet.Get().Find(spec.circle.creatureNo);
            if (fromcreatureno != null)
            {
                spec = fromcreatureno;
            }
        }
            
        // The follow-up enumerator runs only after the full element load, including any recursive
        // evolution or circle loads done inline.
        yield return InnerLoadCharaModel(spec, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, asyncLoadData);
        if (call != null)
            yield return call;
    }

    /// <summary>
    /// Loads one element's assets in a fixed order: attack hit effect and sound, attack buffs, then
    /// (when loadActiveSkill) active skill buffs, effect and sound plus passive buffs, then the
    /// model prefab, the active skill prefab, the evolution target, the paired circle for monsters,
    /// and last the quest voices.
    /// </summary>
    private IEnumerator InnerLoadCharaModel(dmElementData spec, int maten, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice, AsyncLoadData asyncLoadData)
    {
        if (spec.attackData != null && spec.attackData.hiteffect != null)
            yield return spec.attackData.hiteffect.Load();
        if (spec.attackData != null && spec.attackData.se != null)
            yield return spec.attackData.se.Load<AudioClip>( (clip, r, m)=> { spec.attackData.seClip = clip; } );

        if (spec.attackData != null)
            yield return LoadBuffResource(spec.attackData.abilities);

        if (loadActiveSkill && spec.activeSkill != null)
        {
            yield return LoadBuffResource(spec.activeSkill.abilities);

            if (spec.activeSkill.hiteffect != null)
                yield return spec.activeSkill.hiteffect.Load();
            // The seClip check skips the sound load when an earlier pass already filled the clip.
            if (spec.activeSkill.se != null && spec.activeSkill.seClip == null)
                yield return spec.activeSkill.se.Load<AudioClip>( (clip, r, m)=> { spec.activeSkill.seClip = clip; } );
        }
        if (loadActiveSkill && spec.passiveSkills != null && spec.passiveSkills.Count > 0)
        {
            foreach (dmPassiveSkillData passiveskill in spec.passiveSkills)
            {
                yield return LoadBuffResource(passiveskill.abilities);
            }
        }

        // Always loads the element's model into the MODEL prefab cache; the callback is null
        // because GetPrefab reads the result back from that cache.
        yield return LoadPrefab(MODEL, spec.bundle, spec.prefab, null);

        if (loadActiveSkill && spec.activeSkill != null && spec.activeSkill.bundle != null && spec.activeSkill.prefab != null)
        {
            yield return LoadPrefab(ACTIVESKILL, spec.activeSkill.bundle, spec.activeSkill.prefab, null);
        }

        if (loadRealtimeEvolve && spec.CanRealtimeEvolve)
        {
            dmElementData evolve = dmElementDataSet.Get().Find(spec.realtimeEvolve.elementNo);
            if (evolve != null)
            {
                // A queued must-load item hands the evolution target to the delay queue (must
                // false) so it does not hold up isMustDataLoaded; a direct call, or an item
                // already in the delay queue, loads it inline with no asyncLoadData.
                if (asyncLoadData != null && !asyncLoadData.isDelayLoad)
                {
                    asyncLoadData.asyncLoadManager.LoadModelSub(evolve, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, false, false, null);
                }
                else
                {
                    // The evolution target is loaded with the same flags, so a chain of evolutions
                    // is followed one step per recursion until CanRealtimeEvolve is false or Find
                    // returns null.
                    yield return LoadCharaModelSub(evolve, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, null, null);
                }
            }
        }

        // モンスターの場合は対応するサークルも読み込む
        if (spec.type == dmElementData.ElementType.Monster)
        {
            // The circle lookup uses the monster's own number; the recursion reuses asyncLoadData
            // so the circle's evolution and voices follow the same queuing rule.
            dmElementData summon = dmElementDataSet.Get().FindCircle(spec.no);
            if (summon != null)
            {
                yield return InnerLoadCharaModel(summon, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, asyncLoadData);
            }
        }

        if (loadQuestVoice)
        {
            // When running under AsyncLoadManager, quest voices always go to the delay queue, even
            // for must-load items, so they never gate isMustDataLoaded.
            if (asyncLoadData != null)
            {
                asyncLoadData.asyncLoadManager.LoadVoice(spec.type, spec.voices, maten, dmVoiceData.GetQuestVoiceList());
            }
            else
            {
                yield return LoadVoiceSub(spec.type, spec.voices, maten, dmVoiceData.GetQuestVoiceList());
            }
        }
    }

    /// <summary>
    /// Character-level pass run after the element load: the character's own active skill, passive
    /// buffs and attack sound, which may differ from the element's.
    /// </summary>
    private IEnumerator LoadCharaSkillAndAttack(dmCharacter chara, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice)
    {
        if (loadActiveSkill && chara.activeSkill != null)
        {
            yield return LoadBuffResource(chara.activeSkill.abilities);
            if (chara.activeSkill.hiteffect != null)
                yield return chara.activeSkill.hiteffect.Load();
            if (chara.activeSkill.se != null && chara.activeSkill.seClip == null)
                yield return chara.activeSkill.se.Load<AudioClip>( (clip, r, m)=> { chara.activeSkill.seClip = clip; } );

            if (chara.activeSkill.bundle != null && chara.activeSkill.prefab != null)
            {
                yield return LoadPrefab(ACTIVESKILL, chara.activeSkill.bundle, chara.activeSkill.prefab, null);
            }
        }
        if (loadActiveSkill && chara.passiveSkills != null && chara.passiveSkills.Count > 0)
        {
            foreach (dmPassiveSkillData passiveskill in chara.passiveSkills)
            {
                yield return LoadBuffResource(passiveskill.abilities);
            }
        }
            

        if (chara.attack != null && chara.attack.se != null)
        {
            // When the character's attack uses the same sound resource as the element's attack and
            // that clip is already loaded, the clip is shared instead of being loaded a second
            // time.
            if (chara.elem.attackData != null && chara.attack.se.Equals(chara.elem.attackData.se) && chara.elem.attackData.seClip != null)
                chara.attack.seClip = chara.elem.attackData.seClip;
            else
                yield return chara.attack.se.Load<AudioClip>( (clip, r, m)=> { chara.attack.seClip = clip; } );
        }
    }

    /// <summary>
    /// Loads the requested voice types for the character's voice data sequentially; nothing happens
    /// when the character has no voice data or voiceid.
    /// </summary>
    public IEnumerator LoadVoice(dmCharacter chara, IEnumerable<dmVoiceData.Type> voicetypes)
    {
        yield return LoadVoiceSub(chara.elemtype, chara.voicedata, chara.maten, voicetypes);
    }

    /// <summary>
    /// Returns null when the character has no voice data or voiceid; otherwise returns the shared
    /// dmVoice, creating an empty one if none is registered yet, without loading anything.
    /// </summary>
    public dmVoice GetVoice(dmCharacter chara)
    {
        dmVoice voice = null;
        if ( chara.voicedata != null && chara.voicedata.voiceid != null && !voiceset.TryGetValue(chara.voicedata.voiceid, out voice) )
        {
            voice = new dmVoice();
            voiceset.Add(chara.voicedata.voiceid, voice);
        }
        return voice;
    }

    /// <summary>
    /// The dmVoice for a voiceid is created on first use and then reused, so several characters
    /// with the same id load into one object; types are loaded one after another.
    /// </summary>
    private IEnumerator LoadVoiceSub(dmElementData.ElementType elemtype, dmVoiceData voicedata, int maten, IEnumerable<dmVoiceData.Type> voicetypes)
    {
        if ( voicedata != null && voicedata.voiceid != null )
        {
            dmVoice voice = null;
            if ( !voiceset.TryGetValue(voicedata.voiceid, out voice) )
            {
                voice = new dmVoice();
                voiceset.Add(voicedata.voiceid, voice);
            }

            foreach(dmVoiceData.Type voicetype in voicetypes)
            {
                yield return voice.Load(elemtype, voicetype, voicedata, maten);
            }
        }
    }

    /// <summary>
    /// Does nothing for null data, a null voiceid, or an id that has no entry.
    /// </summary>
    public void ClearVoice(dmVoiceData voicedata)
    {
        dmVoice voice = null;
        if (voicedata == null || voicedata.voiceid == null)
            return;
        if ( voiceset.TryGetValue(voicedata.voiceid, out voice) )
        {
            // The entry is removed before ClearObject, so a later GetVoice or LoadVoiceSub for
            // this id creates a fresh dmVoice.
            voiceset.Remove(voicedata.voiceid);
            voice.ClearObject();
        }
    }

    /// <summary>
    /// Returns only a bundle already loaded; it never starts a download.
    /// </summary>
    public AssetBundle GetBundle(string prefix, string bundle)
    {
        string name = prefix + bundle;
        // Same normalization as LoadBundle: a doubled slash from the join is collapsed and one
        // leading slash is dropped, so "" with "/x" becomes "x"; keys must match what LoadBundle
        // stored.
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }
        return bundles.ContainsKey(name) ? bundles[name] : null;
    }

    public AssetBundle GetBundle(dmResourceData resource)
    {
        return GetBundle(resource.prefix, resource.bundle);
    }

    /// <summary>
    /// A coroutine stopped mid-download never reaches its loading.Remove, so clearing the set here
    /// keeps later requests for those names from waiting forever; bundles already loaded stay
    /// cached.
    /// </summary>
    public void OnSceneChange()
    {
        loading.Clear();
    }

    private UnityWebRequest GetUnityWebRequest(string url, string hash)
    {
        // Ticks change on every call, so no two requests share the same URL.
        string query = "?tick="+System.DateTime.Now.Ticks.ToString();

        UnityWebRequest www;
        if ( hash != null )
        {
            // With a manifest hash the request goes through Unity's versioned cache with a CRC of
            // 0, so no CRC check is made; without a hash the bundle is downloaded uncached.
            www = UnityWebRequestAssetBundle.GetAssetBundle(url + query, Hash128.Parse(hash), 0);
        }
        else
        {
          www = UnityWebRequestAssetBundle.GetAssetBundle(url + query);
        }
        return www;
    }


    /// <summary>
    /// Coroutine that makes the bundle available in bundles and then calls complated once, whether
    /// it was already loaded, downloaded now, or failed.
    /// </summary>
    public IEnumerator LoadBundle(string prefix, string bundle, Completed complated = null)
    {
        // キャッシュが有効になるまで待つ
        while( !Caching.ready )
        {
            yield return null;
        }

        // 最大同時通信数を超えてたら待つ
        while( loading.Count >= MaxConnection )
        {
            // Limits concurrent downloads to MaxConnection across all callers; waiting is one
            // frame per check.
            yield return null;
        }

        string name = prefix + bundle;
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }

        // 同じバンドルを読み込んでる最中は待つ
        while( loading.Contains(name) )
        {
            // A second request for a name already downloading waits here and then finds it in
            // bundles below, instead of starting a duplicate download.
            yield return null;
        }

        // An already loaded bundle is reported as a success with no network access.
        if ( bundles.ContainsKey(name) )
        {
            if ( complated != null )
                complated(prefix, bundle, bundles[name], true, null);
            yield break;
        }
        // Marked as loading before the first yield so other callers see it at once.
        loading.Add(name);

        string url = Config.Get().networkConfig.assetURL + ASSET_PATH + name;
        // A null hash, when the manifest has no entry for this name, selects the uncached request
        // path.
        string hash = ManifestUtility.Hash(name);
        float timeToLoad = Time.time;
        using ( UnityWebRequest www = GetUnityWebRequest(url, hash))
        {
            yield return www.SendWebRequest();

            // Removed before the error check so that waiters on this name are released on failure
            // too; a failed name is not stored, so the next request retries the download.
            loading.Remove(name);
            // A network error or any non-empty error string counts as failure; the bundle is then
            // not stored and complated gets a null bundle and the error.
            if ( www.isNetworkError || www.error != null && www.error != string.Empty)
            {
                dmDebug.Pop("LoadBundle " + name + " failed\n" + www.error);
                dmDebug.LogError(string.Format("LoadBundle({0}, {1}) => URL:{2}, NAME:{3}, ERROR:{4}", prefix, bundle, url, name, www.error));
                if ( complated != null )
                    complated(prefix, bundle, null, false, www.error);
                yield break;
            }

            // A null bundle here is still reported as a success to complated, but is not stored,
            // so later calls download again.
            AssetBundle assetbundle = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
            if ( assetbundle != null )
                bundles[name] = assetbundle;
            if ( complated != null )
                complated(prefix, bundle, assetbundle, true, null);
            // For versioned bundles whose name starts with the scene prefix, excluding the shared
            // bundle, older cached versions with the same file name are removed so only the
            // current hash stays on disk.
            if ( assetbundle != null && hash != null && name.StartsWith(SCENE) && !name.Contains(SCENARIO_BUNDLE) )
            {
                bool result = Caching.ClearOtherCachedVersions(Path.GetFileNameWithoutExtension(assetbundle.name), Hash128.Parse(hash));
                Debug.LogFormat("Caching.ClearOtherCachedVersions {0}:{1} => {2}", assetbundle.name, hash, result);
            }
            Debug.LogFormat("LoadBundle({0}, {1}) => {2}", prefix, bundle, Time.time - timeToLoad);
        }
    }

    /// <summary>
    /// Returns false if the bundle is not loaded; otherwise unloads it and forgets both the bundle
    /// and its prefab cache.
    /// </summary>
    public bool ClearBundle(string prefix, string bundle)
    {
        string name = prefix + bundle;
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }
        if ( !bundles.ContainsKey(name) )
            return false;
        AssetBundle assetbundle = bundles[name];
        bundles.Remove(name);
        // Unload(true) also destroys assets already loaded from the bundle, so GameObjects held
        // from it become invalid.
        assetbundle.Unload(true);
        GameObject.DestroyImmediate(assetbundle);

        // The prefab map for this bundle is dropped because its entries point at assets destroyed
        // by the unload.
        if (prefabs.ContainsKey(name))
            prefabs.Remove(name);

        return true;
    }

    /// <summary>
    /// Clears voices, then unloads every bundle with its loaded assets and empties both caches; the
    /// loading set is left as it is.
    /// </summary>
    public bool ClearAll()
    {
        foreach(var v in voiceset)
            v.Value.ClearObject();
        voiceset.Clear();
        
        foreach(var b in bundles)
            b.Value.Unload(true);
        prefabs.Clear();
        bundles.Clear();
        
        return true;
    }

    /// <summary>
    /// Reports whether the manifest's current version of the bundle is already in Unity's disk
    /// cache, without loading it.
    /// </summary>
    public bool HasCache(string prefix, string bundle)
    {
        string name = prefix + bundle;

        string hash = ManifestUtility.Hash(name);
        // Without a manifest hash there is no version to look up, so the answer is false.
        if ( hash == null )
            return false;
        
        if (Caching.IsVersionCached(Config.Get().networkConfig.assetURL + ASSET_PATH + bundle, Hash128.Parse(hash)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the in-memory bundles map, using the same name normalization as LoadBundle.
    /// </summary>
    public bool HasBundle(string prefix, string bundle)
    {
        string name = prefix + bundle;
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }
        return bundles.ContainsKey(name);
    }

    public bool HasBundle(dmResourceData resource)
    {
        return HasBundle(resource.prefix, resource.bundle);
    }

    public T GetAsset<T>(dmResourceData resource) where T : UnityEngine.Object
    {
        return GetAsset<T>(resource.prefix, resource.bundle, resource.path);
    }

    /// <summary>
    /// Synchronous lookup in an already loaded bundle; returns null when the bundle is not loaded
    /// or the asset is missing.
    /// </summary>
    public T GetAsset<T>(string prefix, string bundle, string path) where T : UnityEngine.Object
    {
        AssetBundle assetbundle = GetBundle(prefix, bundle);
        if ( assetbundle == null )
            return null;

        // Only the part after the last '/' is used, so "ui/icons/a" is looked up as "a".
        int index = path.LastIndexOf('/');
        if ( index >= 0 ){
            path = path.Substring(index + 1);
        }
        T asset = assetbundle.LoadAsset<T>(path);
        
        // On a miss every asset name in the bundle is logged, to help find a misspelled path.
        if ( asset == null ){
            string[] names = assetbundle.GetAllAssetNames();
            foreach(string name in names)
                dmDebug.Log(name);
        }
        
        // If the name exists but under a different type, its actual type is logged; the typed
        // result stays null.
        if ( asset == null ){
            UnityEngine.Object obj = assetbundle.LoadAsset(path);
            if ( obj != null ){
                Debug.LogFormat("GetPrefab Load FAILED, {0} is type of {1}", path, obj.GetType().FullName);
            }
        }
        return asset;
    }

    public GameObject GetPrefab(dmResourceData resource)
    {
        return GetPrefab(resource.prefix, resource.bundle, resource.path);
    }

    /// <summary>
    /// Synchronous prefab lookup: served from the prefab cache when present, otherwise loaded from
    /// an already loaded bundle; it never downloads.
    /// </summary>
    public GameObject GetPrefab(string prefix, string bundle, string prefab)
    {
        string name = prefix + bundle;
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }
        Dictionary<string, GameObject> dic;
        if ( prefabs.TryGetValue(name, out dic ))
        {
            GameObject obj = null;
            if ( dic.TryGetValue(prefab, out obj ) )
            {
                return obj;
            }
        }
        else
        {
            // The inner map is created even when the bundle turns out not to be loaded, so later
            // lookups find an empty map.
            prefabs[name] = new Dictionary<string, GameObject>();
        }

        AssetBundle assetbundle = GetBundle(prefix, bundle);
        if ( assetbundle == null )
            return null;

        // Directory parts are dropped and ".prefab" appended, so "fx/hit" loads asset
        // "hit.prefab"; the result, even null, is cached under "hit".
        int index = prefab.LastIndexOf('/');
        if ( index >= 0 ){
            prefab = prefab.Substring(index + 1);
        }
        GameObject go = assetbundle.LoadAsset<GameObject>(prefab + ".prefab");
        prefabs[name][prefab] = go;
        return go;
    }

    public IEnumerator LoadAsset<Type>(dmResourceData resource, System.Action<Type, bool, string> call) where Type : UnityEngine.Object
    {
        yield return LoadAsset<Type>(resource.prefix, resource.bundle, resource.path, call);
    }

    /// <summary>
    /// Downloads the bundle if needed, then loads one asset asynchronously; call gets (null, false,
    /// error) when the bundle cannot be had, and otherwise (asset, asset != null, null).
    /// </summary>
    public IEnumerator LoadAsset<Type>(string prefix, string bundle, string path, System.Action<Type, bool, string> call) where Type : UnityEngine.Object
    {
        float timeToLoad = Time.time;
        AssetBundle assetbundle = GetBundle(prefix, bundle);
        
        string message = null;
        
        // message is only set by this LoadBundle callback, so it stays null when the bundle was
        // already loaded.
        if ( assetbundle == null )
        {
            yield return LoadBundle(prefix, bundle, delegate(string p, string n, AssetBundle b, bool r, string m){ message = m; assetbundle = b; });
            if (assetbundle == null)
            {
                if ( call != null )
                    call((Type)null, false, message);
                yield break;
            }
        }
        // Unlike GetAsset, path is passed whole here, with no directory stripping.
        var asyncio = assetbundle.LoadAssetAsync<Type>(path);
        while(!asyncio.isDone)
            yield return null;
            
        Type asset = asyncio.asset as Type;
        Debug.LogFormat("LoadAsset({0}, {1}, {2}) => {3}", prefix, bundle, path, Time.time - timeToLoad);
        if ( call != null )
            call(asset, asset != null, message);
    }

    /// <summary>
    /// Loads a Texture2D and wraps it in a Sprite covering the whole texture with a centred pivot;
    /// on failure call gets (null, false, message).
    /// </summary>
    public IEnumerator LoadSprite(dmResourceData resource, System.Action<Sprite, bool, string> call)
    {
        yield return LoadAsset<Texture2D>(resource.prefix, resource.bundle, resource.path, delegate(Texture2D t, bool r, string m){
            if ( call != null )
            {
                // A new Sprite is created on every call; sprites are not cached.
                if ( t != null )
                    call(Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)), true, null);
                else
                    call(null, false, m);
            }
        });
    }

    public IEnumerator LoadSprite(string prefix, string bundle, string path, System.Action<Sprite, bool, string> call)
    {
        yield return LoadAsset<Texture2D>(prefix, bundle, path, delegate(Texture2D t, bool r, string m){
            if ( call != null )
            {
                if ( t != null )
                    call(Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)), true, null);
                else
                    call(null, false, m);
            }
        });
    }

    /// <summary>
    /// Sets image.sprite only on success and when an Image was given; call gets the success flag
    /// and message either way.
    /// </summary>
    public IEnumerator LoadImage(string prefix, string bundle, string path, Image image, System.Action<bool, string> call = null)
    {
        yield return LoadSprite(prefix, bundle, path, delegate(Sprite sprite, bool r, string m){
            if ( sprite != null && image != null)
                image.sprite = sprite;
            if ( call != null )
                call(r, m);
        });
    }

    /// <summary>
    /// Loads a bundle and then one prefab from it asynchronously, caching the prefab; with a null
    /// prefab only the bundle is loaded and call gets a null obj.
    /// </summary>
    public IEnumerator LoadPrefab(string prefix, string bundle, string prefab, PrefabLoaded call = null)
    {
        string name = prefix + bundle;
        name = name.Replace("//", "/");
        if ( name.StartsWith("/") )
        {
            name = name.Substring(1);
        }
        Dictionary<string, GameObject> dic;
        if ( prefabs.TryGetValue(name, out dic ))
        {
            GameObject obj;
            // A cached prefab is returned without touching the bundle; a null prefab never hits
            // the cache and always goes through LoadBundle.
            if ( prefab != null && dic.TryGetValue(prefab, out obj ) )
            {
                if ( call != null )
                {
                    call(prefix, bundle, prefab, obj);
                }
                yield break;
            }
        }
        else
        {
            // The inner map is created before the download so the store into it below cannot fail.
            prefabs[name] = new Dictionary<string, GameObject>();
        }

        dmDebug.Log("LoadBundle("+prefix+", "+bundle+")");

        AssetBundle assetbundle = null;
        // Only the bundle from the callback is kept; a failure shows up as a null assetbundle.
        yield return LoadBundle(prefix, bundle, delegate(string p, string b, AssetBundle a, bool r, string m){ assetbundle = a; });
        if ( assetbundle == null )
        {
            dmDebug.Pop("LoadBundle "+name+" failed");
            dmDebug.LogError("LoadBundle("+prefix+", "+bundle+") => FAILED");
            if ( call != null )
                call(prefix, bundle, prefab, null);
            yield break;
        }

        // Bundle-only request: success is signalled by reaching this callback, with a null object.
        if ( prefab == null )
        {
            if ( call != null )
                call(prefix, bundle, prefab, null);
            yield break;
        }

        // The name is used as given plus ".prefab", with no directory stripping, unlike GetPrefab.
        AssetBundleRequest async = assetbundle.LoadAssetAsync(prefab + ".prefab");
        while(!async.isDone){
            yield return null;
        }
        GameObject go = async.asset as GameObject;
        // Only a non-null GameObject is cached, so a missing prefab is retried on the next call.
        if ( go != null )
        {
            prefabs[name][prefab] = go;
        }
        if ( call != null )
        {
            call(prefix, bundle, prefab, go);
        }
    }

    /// <summary>
    /// Loads the items strictly one after another; failures are ignored and do not stop the list.
    /// </summary>
    public IEnumerator LoadList(IEnumerable<Item> items)
    {
        foreach(Item i in items)
        {
            if ( i.prefab != null )
            {
                yield return LoadPrefab(i.prefix, i.bundle, i.prefab, delegate(string prefix, string bundle, string prefab, GameObject obj){});
            }
            else
            {
                yield return LoadBundle(i.prefix, i.bundle, delegate(string p, string n, AssetBundle a, bool r, string m){});
            }
        }
    }

    /// <summary>
    /// One queued unit of work for AsyncLoadManager; isDelayLoad tells which queue it came from and
    /// whether it counts toward isMustDataLoaded.
    /// </summary>
    private abstract class AsyncLoadData
    {
        public bool isDelayLoad{ get; private set; }
        public AsyncLoadManager asyncLoadManager{ get; private set; }
        public AsyncLoadData(AsyncLoadManager asyncLoadManager, bool isDelayLoad)
        {
            this.asyncLoadManager = asyncLoadManager;
            this.isDelayLoad = isDelayLoad;
        }
        public abstract IEnumerator Load(dmBundleManager manager);
    }

    /// <summary>
    /// Queued character model load; its fields are the arguments later passed to LoadCharaModelSub.
    /// </summary>
    private class AsyncLoadModelData : AsyncLoadData
    {
        public dmElementData spec;
        public int maten;
        public bool loadActiveSkill;
        public bool loadRealtimeEvolve;
        public bool loadQuestVoice;
        public IEnumerator call;
        /// <summary>
        /// When true, the manager's callOnLoad runs after this item finishes.
        /// </summary>
        public bool callOnLoad;

        public AsyncLoadModelData(AsyncLoadManager asyncLoadManager, dmElementData spec, int maten, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice, bool isDelayLoad, bool callOnLoad, IEnumerator call) : base(asyncLoadManager, isDelayLoad)
        {
            this.spec = spec;
            this.maten = maten;
            this.loadActiveSkill = loadActiveSkill;
            this.loadRealtimeEvolve = loadRealtimeEvolve;
            this.loadQuestVoice = loadQuestVoice;
            this.call = call;
            this.callOnLoad = callOnLoad;
        }

        public override IEnumerator Load(dmBundleManager manager)
        {
            // Passing this as asyncLoadData makes nested evolution and voice loads go onto the
            // manager's delay queue.
            yield return manager.LoadCharaModelSub(spec, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, this, call);
            if ( call != null )
                yield return call;
            // Fires when this item's own steps are done, not when the delay-queue items it spawned
            // are done.
            if ( callOnLoad && asyncLoadManager.callOnLoad != null )
                asyncLoadManager.callOnLoad();
        }
    }

    /// <summary>
    /// Queued voice load; always a delayed item, so it never blocks isMustDataLoaded.
    /// </summary>
    private class VoiceLoadData : AsyncLoadData
    {
        public dmElementData.ElementType elemtype;
        public dmVoiceData voicedata;
        public int maten;
        public IEnumerable<dmVoiceData.Type> voicetypes;

        public VoiceLoadData(AsyncLoadManager asyncLoadManager, dmElementData.ElementType elemtype, dmVoiceData voicedata, int maten, IEnumerable<dmVoiceData.Type> voicetypes) : base(asyncLoadManager, true)
        {
            this.elemtype = elemtype;
            this.voicedata = voicedata;
            this.maten = maten;
            this.voicetypes = voicetypes;
        }

        public override IEnumerator Load(dmBundleManager manager)
        {
            yield return manager.LoadVoiceSub(elemtype, voicedata, maten, voicetypes);
        }
    }

    /// <summary>
    /// Queues model and voice loads and runs them as coroutines on the given MonoBehaviour, at most
    /// maxRoutineNumber at once, always taking must-load items before delayed ones.
    /// </summary>
    public class AsyncLoadManager
    {
        public System.Action callOnLoad{ get; private set; }

        private MonoBehaviour       loader_;
        private dmBundleManager     manager_;

        /// <summary>
        /// Must-load items: those requested through LoadModel and LoadModelSub with must true.
        /// </summary>
        Queue<AsyncLoadData>        mustqueue_ = new Queue<AsyncLoadData>();
        private Queue<AsyncLoadData> delayqueue_ = new Queue<AsyncLoadData>();
        
        /// <summary>
        /// active_ counts items being processed by any routine; mustLoadActive_ counts only the
        /// must-load ones among them.
        /// </summary>
        private int active_;
        private int mustLoadActive_;

        /// <summary>
        /// Limit on concurrently processed items; SetMaxRoutineNumber changes it, and running
        /// routines check it again after each item.
        /// </summary>
        private int maxRoutineNumber = 3;
        
        public AsyncLoadManager(MonoBehaviour loader, System.Action callOnLoad)
        {
            loader_ = loader;
            this.callOnLoad = callOnLoad;
            this.manager_ = dmBundleManager.Get();
        }

        public void SetMaxRoutineNumber(int value)
        {
            maxRoutineNumber = value;
        }

        public bool isLoaded
        {
            // True only when both queues are empty and no item is being processed.
            get{ return mustqueue_.Count == 0 && delayqueue_.Count == 0 && active_ == 0; }
        }

        public bool isMustDataLoaded
        {
            // Delayed items may still be queued or running while this is true.
            get { return mustqueue_.Count == 0 && mustLoadActive_ == 0; }
        }
        
        private bool QueueEmpty
        {
            get{ return mustqueue_.Count == 0 && delayqueue_.Count == 0; }
        }

        public void LoadModel(dmCharacter chara, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice, bool callOnLoad)
        {
            // 先に読みに行きたいから
            LoadModelSub(chara.elem, chara.maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, true, callOnLoad, manager_.LoadCharaSkillAndAttack(chara, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice));
        }

        public void LoadModel(dmElementData spec, int maten, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice = true, bool callOnLoad = false)
        {
            LoadModelSub(spec, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, true, callOnLoad, null);
        }

        /// <summary>
        /// must picks the queue; a delayed item is marked isDelayLoad, so its nested loads also
        /// stay on the delay queue.
        /// </summary>
        public void LoadModelSub(dmElementData spec, int maten, bool loadActiveSkill, bool loadRealtimeEvolve, bool loadQuestVoice, bool must, bool callOnLoad, IEnumerator call)
        {
            Queue<AsyncLoadData> queue = must ? this.mustqueue_ : this.delayqueue_;
            queue.Enqueue(new AsyncLoadModelData(this, spec, maten, loadActiveSkill, loadRealtimeEvolve, loadQuestVoice, !must, callOnLoad, call));
            // StartCoroutine runs LoadRoutine up to its first yield at once, so active_ has
            // already risen when this returns; with a limit of 3 and five requests in a row, the
            // fourth and fifth are only queued and are picked up when a routine finishes an item.
            if ( active_ < maxRoutineNumber )
            {
                loader_.StartCoroutine(LoadRoutine());
            }
        }

        /// <summary>
        /// Voices go only to the delay queue, behind all must-load items.
        /// </summary>
        public void LoadVoice(dmElementData.ElementType elemtype, dmVoiceData voicedata, int maten, IEnumerable<dmVoiceData.Type> voicetypes)
        {
            this.delayqueue_.Enqueue(new VoiceLoadData(this, elemtype, voicedata, maten, voicetypes));
            if ( active_ < maxRoutineNumber )
            {
                loader_.StartCoroutine(LoadRoutine());
            }
        }

        /// <summary>
        /// Returns null when both queues are empty.
        /// </summary>
        private AsyncLoadData Pop()
        {
            if ( mustqueue_.Count > 0 )
            {
                return mustqueue_.Dequeue();
            }
            if ( delayqueue_.Count > 0 )
            {
                return delayqueue_.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Worker loop: keeps taking items until the queues are empty or the limit is reached, so
        /// one routine may process many items in turn.
        /// </summary>
        private IEnumerator LoadRoutine()
        {
            while( !QueueEmpty && active_ < maxRoutineNumber )
            {
                AsyncLoadData data = Pop();
                if ( data != null )
                {
                    active_ ++;
                    if ( !data.isDelayLoad )
                        mustLoadActive_ ++;
                    // Counters stay raised for the whole load, so isLoaded and isMustDataLoaded
                    // stay false until the item has finished.
                    yield return data.Load(manager_);
                    if ( !data.isDelayLoad )
                        mustLoadActive_ --;
                    active_ --;
                }
            }
        }
    }
}
