/*
 * Plays the summon animation sequence for one draw. It reads the scene setting, sends the summon
 * request and loads assets in the LoadSummons coroutine, then steps through a list of animation
 * prefabs one at a time. Update creates the prefab at index_ whenever run_ is set and no root is
 * live. OnPlayEnd clears that root and advances index_, so the next frame loads the following
 * entry. Entry 0 is the opening, and later entries reveal drawn characters, with animation index,
 * card textures and sound chosen from each character's rarity and type. Finishing the last entry
 * or clicking the button opens the result scene with the same data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Summon
{
    /// <summary>
    /// Start fetches this AudioSource with GetComponent for the per-animation sound effects.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class dmSummonAnimController : MonoBehaviour
    {
        /// <summary>
        /// Card back textures for one element type, one per rarity band; GetCardBackTexture picks
        /// the field.
        /// </summary>
        [System.Serializable]
        public struct CardBgSprite
        {
            public Texture2D Normal;
            public Texture2D Rare;
            public Texture2D SuperRare;
        }
        public Script_SpriteStudio_ManagerDraw renderingView;
        public CardBgSprite daemon;
        public CardBgSprite monster;
        public CardBgSprite gimmick;

        /// <summary>
        /// GetAnimList picks one of these lists by genre and pull size. Element 0 of the chosen
        /// list is the opening and the last element is kept last when the list is trimmed.
        /// </summary>
        public List<GameObject> friendOneAnimList;
        public List<GameObject> friendTenAnimList;
        public List<GameObject> premiumOneAnimList;
        public List<GameObject> premiumTenAnimList;

        public Button clickTarget;

        public GameObject bg;
        public GameObject loading;

        /// <summary>
        /// Each value's int is passed to AnimationPlay as the opening animation index. OpeningSe
        /// subtracts one from it to get the matching SeFlag, so the order here must line up with
        /// SeFlag.
        /// </summary>
        public enum OpeningAnimFlag
        {
            f,
            n_n,
            n_r,
            r_r,
            r_sr,
            sr_sr,
        }
        public OpeningAnimFlag OpeningAnim = OpeningAnimFlag.f;

        /// <summary>
        /// Each value's int is the animation index for a single character reveal.
        /// </summary>
        public enum SingleAnimFlag
        {
            n,
            r,
            sr,
            star1,
            star2,
        }
        public SingleAnimFlag SingleAnim = SingleAnimFlag.n;
        /// <summary>
        /// Used for entry 10. GetAnimFlag casts it to SingleAnimFlag and passes on the int, so
        /// these values are animation indexes too.
        /// </summary>
        public enum TenAnimFlag
        {
            premium_n,
            friend_n,
            premium_r,
            friend_r,
            premium_sr,
            friend_sr,
            premium_r1,
            friend_r1,
            premium_r2,
            friend_r2,
        }
        public TenAnimFlag TenAnim = TenAnimFlag.premium_n;

        /// <summary>
        /// When true, the inspector values OpeningAnim, SingleAnim and TenAnim replace the
        /// rarity-based choices.
        /// </summary>
        public bool force = false;

        dmSummonData summon_;
        dmSummonData summon { get { return summon_; } }
        dmSummonData.ButtonData button_;
        dmSummonData.ButtonData button { get { return button_; } }

        Api.Summon.Execute api_;
        Api.Summon.Execute api { get { return api_; } }


        dmPlayerExpandData expand_;
        Dictionary<string, int> numberOfRun_;

        /// <summary>
        /// The first five members follow OpeningAnimFlag.n_n through sr_sr in the same order, and
        /// OpeningSe relies on that.
        /// </summary>
        enum SeFlag
        {
            OpeningN_N,
            OpeningN_R,
            OpeningR_R,
            OpeningR_SR,
            OpeningSR_SR,
            SummonR1,
            SummonR3,
            SummonR4,
            SummonR5,
        }

        /// <summary>
        /// Holds the inspector list itself, not a copy, so the trimming in LoadSummons removes
        /// entries from that serialized list.
        /// </summary>
        List<GameObject> animList_;
        List<GameObject> animList { get { return animList_; } }

        /// <summary>
        /// Card face textures in api.characters order; an entry is skipped when its load returns
        /// null.
        /// </summary>
        List<Texture2D> textureList_;

        /// <summary>
        /// index_ is the position in animList; run_ holds Update back until loading ends; a null
        /// sscroot_ means the next entry is due.
        /// </summary>
        int index_;
        bool run_;
        Script_SpriteStudio_Root sscroot_;
        /// <summary>
        /// Index j pairs the face slot CharaFront[j] with the back slot CharaBack[j] for the j-th
        /// character; each array has 11 entries.
        /// </summary>
        readonly int[] CharaFront = new int[] { 1, 4, 5, 6, 7, 8, 9, 10, 11, 2, 3 };
        readonly int[] CharaBack = new int[] { 12, 15, 16, 17, 18, 19, 20, 21, 22, 13, 14 };

        AudioSource audioSouce_;
        AudioSource jingleSource_;
        Dictionary<SeFlag, string> se_list_;
        /// <summary>
        /// Holds only the clips that loaded, so LoadAnim checks for the key before playing.
        /// </summary>
        Dictionary<SeFlag, AudioClip> se_;

        /// <summary>
        /// Kept from entry 0 so OpeningSe can map the chosen opening to a sound.
        /// </summary>
        int openingAnim_;

        /// <summary>
        /// Hooks up the skip button and shows the loading object until LoadSummons finishes.
        /// </summary>
        void Awake()
        {
            clickTarget.onClick.AddListener(OnClickEnd);
            bg.SetActive(false);
            loading.SetActive(true);
        }

        void Start()
        {
            dmSe.Get();
            audioSouce_ = GetComponent<AudioSource>();
            // Sound effects play at 40% of the shared SE volume; for example, 0.5 gives 0.2.
            audioSouce_.volume = dmSe.volume * 0.4f;

            Initialize();
        }

        void Update()
        {
            // Loads an entry only after loading has finished and OnPlayEnd has cleared the
            // previous root.
            if (!run_) { return; }

            if (sscroot_ == null)
            {
                LoadAnim();
            }
        }

        /// <summary>
        /// Reads the setting left by the previous scene, builds the request from the summon and
        /// button numbers, and resets playback state before starting the load coroutine.
        /// </summary>
        void Initialize()
        {
            var setting = dmSceneController.Instance.sceneSettting as dmSummonAnimSetting;

            summon_ = setting.summon;
            button_ = setting.button;
            expand_ = setting.expand;
            numberOfRun_ = setting.numberOfRun;
            api_ = new Api.Summon.Execute(summon.no, button.no);

            run_ = false;
            index_ = 0;
            sscroot_ = null;
            animList_ = GetAnimList();
            textureList_ = new List<Texture2D>();
            se_list_ = MakeSeDictionary();

            StartCoroutine(LoadSummons());
        }

        void LoadAnim()
        {
            var AnimPrefab = animList[index_];
            GameObject InstanceAnimation = Instantiate(AnimPrefab,
                         new Vector3(0f, 0f, 0f), Quaternion.identity);
            InstanceAnimation.transform.localScale = new Vector3(0.0093f, 0.0093f, 1f);
            // The root component under the new instance receives the draw manager and the end
            // callback before it plays.
            sscroot_ = Library_SpriteStudio.Utility.Parts.RootGetChild(InstanceAnimation);
            Debug.Log("ANIM PLAY => TimePerFrame:" + sscroot_.TimePerFrame + ", TimeRange:" + sscroot_.TimeRange);
            sscroot_.InstanceManagerDraw = renderingView;
            sscroot_.FunctionPlayEnd = OnPlayEnd;

            sscroot_.AnimationPlay(GetAnimFlag(), 1, 0, 1f,
                                   Script_SpriteStudio_Root.PlayStyle.NO_CHANGE,
                                   string.Empty, int.MinValue, string.Empty, int.MaxValue);
            // Textures are swapped after AnimationPlay on every root under the instance.
            SetAnimTexture();

            var flag = PlaySeFlag();
            if (se_.ContainsKey(flag))
            {
                audioSouce_.clip = se_[flag];
                audioSouce_.Play();
            }

        }

        /// <summary>
        /// After the last entry, opens the result scene and clears run_ to stop Update. Otherwise,
        /// clearing sscroot_ and advancing index_ makes the next Update load the following entry.
        /// </summary>
        bool OnPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
        {
            if (index_ + 1 >= animList.Count)
            {
                dmSceneController.Instance.LoadScene(new dmSummonResultSetting(
                    summon, button, api, expand_, numberOfRun_));
                sscroot_ = null;
                run_ = false;
                return false;
            }
            sscroot_ = null;
            index_++;
            return false;
        }

        /// <summary>
        /// Ignored while loading. Otherwise stops both sounds and goes straight to results, and
        /// clearing run_ keeps Update from loading another entry.
        /// </summary>
        void OnClickEnd()
        {
            if (!run_) { return; }
            StopSE();
            dmSceneController.Instance.LoadScene(new dmSummonResultSetting(
                    summon, button, api, expand_, numberOfRun_));
            sscroot_ = null;
            run_ = false;
        }

        /// <summary>
        /// Runs in order: fades the BGM, loads the jingle and result music, fetches expand data
        /// only if the setting lacked it, then sends the summon request. Every later step depends
        /// on that request's result.
        /// </summary>
        IEnumerator LoadSummons()
        {
            dmBGM.Instance.FadeOut();

            AudioClip jingle = null;
            yield return dmBGM.SummonAnim.Load<AudioClip>(
                (AudioClip clip, bool r, string m) => { jingle = clip; });

            yield return dmBGM.SummonResult.Load();

            if (expand_ == null)
            {
                yield return Api.CallApi.Call<Api.My.Expand>(
                new Api.My.Expand(),
                (Api.My.Expand api, Api.Status status) => { expand_ = api.expand; });
            }

            yield return Api.CallApi.Call(api);

            // Any nonzero result shows a message chosen by code, waits for the dialog to close and
            // returns to the title scene, so playback never starts.
            if (api.result != 0)
            {
                string message;
                switch (api.result)
                {
                    case 303:
                        message = "開催期間が終了しました。\nタイトルに戻ります。";
                        break;
                    case 9:
                        message = "致命的なエラーが発生しました。\nタイトルに戻ります。";
                        break;
                    default:
                        message = "アプリケーションエラーが発生しました。\nタイトルに戻ります。";
                        break;
                }
                var dialog = dmConfirmDialog.Create(message);

                while (!dialog.closed)
                {
                    yield return null;
                }

                dmSceneController.Instance.LoadScene(new Title.dmTitleSetting(Api.Status.Fatal));

                yield break;
            }

            // For summon number 1, several player data sets are requested again before playback.
            if (summon.no == 1)
            {
                yield return Api.CallApi.Call(new Api.My.Characters());

                yield return Api.CallApi.Call(new Api.My.MasterSkills());

                yield return Api.CallApi.Call(new Api.My.Deck());

                yield return Api.CallApi.Call(new Api.My.Items());

                yield return Api.CallApi.Call(new Api.My.Point());
            }

            // Loads each drawn character's card face in order; a failed load adds nothing.
            foreach (var c in api.characters)
            {
                yield return dmBundleManager.Get().LoadAsset<Texture2D>(
                        "chara/", c.card_bundle_path, c.card_asset_path,
                        (Texture2D t, bool r, string m) => { if (t != null) { textureList_.Add(t); } });
            }
            // Trims the list to one entry per character plus the opening by removing the
            // second-to-last item, so the final entry stays last. Example: 12 prefabs with
            // charaCount 10 loses one entry, leaving 11.
            while (animList.Count > api.charaCount + 1)
            {
                animList.RemoveAt(animList.Count - 2);
            }

            // Clips are keyed by SeFlag, and the callback adds only non-null clips.
            se_ = new Dictionary<SeFlag, AudioClip>();
            foreach (var kv in se_list_)
            {
                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", kv.Value + ".bundle", kv.Value, (AudioClip clip, bool r, string m) => { if (clip != null) { se_.Add(kv.Key, clip); } });
            }

            // Setting run_ here lets the next Update load entry 0. The jingle's source is kept so
            // StopSE can stop it.
            index_ = 0;
            sscroot_ = null;
            run_ = true;
            bg.SetActive(true);
            loading.SetActive(false);

            jingleSource_ = dmSe.Instance.Play(jingle);
        }

        /// <summary>
        /// A pull size of 1 or less uses the one-shot list and more uses the ten list; any other
        /// genre returns null.
        /// </summary>
        List<GameObject> GetAnimList()
        {
            switch (summon.genre)
            {
                case dmSummonData.Genre.Premium:
                    return button.number <= 1 ? premiumOneAnimList : premiumTenAnimList;
                case dmSummonData.Genre.Friend:
                    return button.number <= 1 ? friendOneAnimList : friendTenAnimList;
            }
            return null;
        }

        /// <summary>
        /// Entry 0 gives the opening index, and entry 10 uses the ten-pull flag for character 9.
        /// Every other entry uses the single flag for character index_-1; for example, index_ 3
        /// reveals character 2.
        /// </summary>
        int GetAnimFlag()
        {
            if (index_ == 0)
            {
                openingAnim_ = (int)GetOpeningAnimFlag();
                return openingAnim_;
            }
            return (int)(index_ == 10 ? (SingleAnimFlag)GetTenAnimFlag(api.chara(index_ - 1)) : GetAnimFlag(api.chara(index_ - 1)));
        }

        /// <summary>
        /// Friend summons always use f. Otherwise the highest rarity among the drawn characters
        /// sets the odds for a roll in 0..999.
        /// </summary>
        OpeningAnimFlag GetOpeningAnimFlag()
        {

            if (force)
            {
                return OpeningAnim;
            }
            if (summon.genre == dmSummonData.Genre.Friend)
            {
                return OpeningAnimFlag.f;
            }

            int rarity = 0;
            foreach (var c in api.characters)
            {
                if (rarity < c.elem.rarity)
                {
                    rarity = c.elem.rarity;
                }
            }

            // Rarity 5 or more gives n_n 10%, n_r 20%, r_r 25%, r_sr 30% and sr_sr 15%; for
            // example, a roll of 600 gives r_sr.
            if (rarity >= 5)
            {
                var r = Random.Range(0, 1000);
                if (r < 100)
                {
                    return OpeningAnimFlag.n_n;
                }
                else if (r < 300)
                {
                    return OpeningAnimFlag.n_r;
                }
                else if (r < 550)
                {
                    return OpeningAnimFlag.r_r;
                }
                else if (r < 850)
                {
                    return OpeningAnimFlag.r_sr;
                }
                return OpeningAnimFlag.sr_sr;
            }
            else if (rarity >= 4)
            {
                // Rarity 4 gives n_n 20%, n_r 50% and r_r 30%; any lower rarity always gets n_n.
                var r = Random.Range(0, 1000);
                if (r < 200)
                {
                    return OpeningAnimFlag.n_n;
                }
                else if (r < 700)
                {
                    return OpeningAnimFlag.n_r;
                }
                return OpeningAnimFlag.r_r;
            }
            return OpeningAnimFlag.n_n;
        }

        /// <summary>
        /// Rarities 5 through 1 map to sr, r, n, star2 and star1; any other value falls back to
        /// star1.
        /// </summary>
        SingleAnimFlag GetAnimFlag(dmCharacter c)
        {
            if (force)
            {
                return SingleAnim;
            }
            switch (c.elem.rarity)
            {
                case 5: return SingleAnimFlag.sr;
                case 4: return SingleAnimFlag.r;
                case 3: return SingleAnimFlag.n;
                case 2: return SingleAnimFlag.star2;
                case 1: return SingleAnimFlag.star1;
            }
            return SingleAnimFlag.star1;
        }

        /// <summary>
        /// Uses the same rarity mapping, split by genre. Unlisted rarities fall back to friend_r1
        /// for friend summons and to premium_n otherwise.
        /// </summary>
        TenAnimFlag GetTenAnimFlag(dmCharacter c)
        {
            if (force)
            {
                return TenAnim;
            }
            if (summon.genre == dmSummonData.Genre.Friend)
            {
                var rarity = c.elem.rarity;
                switch (rarity)
                {
                    case 5: return TenAnimFlag.friend_sr;
                    case 4: return TenAnimFlag.friend_r;
                    case 3: return TenAnimFlag.friend_n;
                    case 2: return TenAnimFlag.friend_r2;
                    case 1: return TenAnimFlag.friend_r1;
                }
                return TenAnimFlag.friend_r1;
            }
            switch (c.elem.rarity)
            {
                case 5: return TenAnimFlag.premium_sr;
                case 4: return TenAnimFlag.premium_r;
                case 3: return TenAnimFlag.premium_n;
                case 2: return TenAnimFlag.premium_r2;
                case 1: return TenAnimFlag.premium_r1;
            }
            return TenAnimFlag.premium_n;
        }

        /// <summary>
        /// For every SpriteStudio root under the instance, puts loaded face texture j in
        /// CharaFront[j] and character j's card back in CharaBack[j].
        /// </summary>
        void SetAnimTexture()
        {
            foreach (Script_SpriteStudio_Root r in sscroot_.GetComponentsInChildren<Script_SpriteStudio_Root>())
            {
                for (var j = 0; j < textureList_.Count; ++j)
                {
                    r.TextureChangeTableMaterial(CharaFront[j], textureList_[j]);
                    r.TextureChangeTableMaterial(CharaBack[j], GetCardBackTexture(api.chara(j)));
                }
            }

        }

        /// <summary>
        /// Element type picks the set, with daemon as the default for unlisted types. Rarity 4 and
        /// up uses SuperRare, 3 uses Rare and anything lower uses Normal.
        /// </summary>
        Texture2D GetCardBackTexture(dmCharacter c)
        {
            var b = daemon;
            switch (c.elem.type)
            {
                case dmElementData.ElementType.Daemon:
                    break;
                case dmElementData.ElementType.Monster:
                    b = monster;
                    break;
                case dmElementData.ElementType.Gimmick:
                    b = gimmick;
                    break;
            }
            if (c.elem.rarity >= 4)
            {
                return b.SuperRare;
            }
            if (c.elem.rarity == 3)
            {
                return b.Rare;
            }
            return b.Normal;
        }

        SeFlag PlaySeFlag()
        {
            return (index_ == 0 ? OpeningSe() : SummonSe());
        }

        /// <summary>
        /// f maps to OpeningN_N, and the others shift down by one; for example, r_r (3) gives
        /// OpeningR_R (2).
        /// </summary>
        SeFlag OpeningSe()
        {
            if (openingAnim_ == (int)OpeningAnimFlag.f)
            {
                return SeFlag.OpeningN_N;
            }
            return (SeFlag)openingAnim_ - 1;
        }

        /// <summary>
        /// Rarities 2 and 3 share SummonR3, which is also the fallback.
        /// </summary>
        SeFlag SummonSe()
        {
            var c = api.chara(index_ - 1);
            switch (c.elem.rarity)
            {
                case 1: return SeFlag.SummonR1;
                case 2:
                case 3: return SeFlag.SummonR3;
                case 4: return SeFlag.SummonR4;
                case 5: return SeFlag.SummonR5;
            }
            return SeFlag.SummonR3;
        }

        /// <summary>
        /// Each value serves as both the bundle name stem and the asset name in LoadSummons.
        /// </summary>
        Dictionary<SeFlag, string> MakeSeDictionary()
        {
            Dictionary<SeFlag, string> dic = new Dictionary<SeFlag, string>();
            dic[SeFlag.OpeningN_N] = "summon_opening_nn";
            dic[SeFlag.OpeningN_R] = "summon_opening_nr";
            dic[SeFlag.OpeningR_R] = "summon_opening_rr";
            dic[SeFlag.OpeningR_SR] = "summon_opening_rsr";
            dic[SeFlag.OpeningSR_SR] = "summon_opening_srsr";
            dic[SeFlag.SummonR1] = "summon_r1";
            dic[SeFlag.SummonR3] = "summon_r3";
            dic[SeFlag.SummonR4] = "summon_r4";
            dic[SeFlag.SummonR5] = "summon_r5";
            return dic;
        }
        /// <summary>
        /// Stops the jingle and the effect sound if either is playing; used by the skip path.
        /// </summary>
        void StopSE()
        {
            if (jingleSource_ != null && jingleSource_.isPlaying)
            {
                jingleSource_.Stop();
            }
            if (audioSouce_ != null && audioSouce_.isPlaying)
            {
                audioSouce_.Stop();
            }
        }
    }
}
