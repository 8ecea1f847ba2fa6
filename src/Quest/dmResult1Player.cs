#if (DEBUG && UNITY_EDITOR) || ADHOC_TEST
#define OUTPUT_DEBUGLOG
#endif

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Library_SpriteStudio;

namespace Quest
{
    /// <summary>
    /// リザルト１Ｐ基底クラス
    /// </summary>
    public class dmResult1Player : MonoBehaviour
    {
        // UI Parts
        public TextMeshProUGUI NameText;
        public Image CharaImage;
        public TextMeshProUGUI LevelText ;
        public TextMeshProUGUI GetExpText;
        public TextMeshProUGUI RemainExpText;
        public Image ExpGaugeImage;

        public GameObject LevelupView;
        public GameObject LevelupEffect;

        // 動作変数
        int beforeLevel_ = 0;
        int afterLevel_ = 0;
        int beforeTotal_ = 0;
        int afterTotal_ = 0;

        int beforeExp_ = 0;
        int afterExp_ = 0;
        int beforeMaxExp_ = -1;
        int afterMaxExp_ = -1;
        int getExp_ = 0;
        int remainExp_ = 0;

        bool done_ = false;
        const float RoopTime = 1.0f;

        private static FunctionCallBackPlayEnd aio;
        private List<GameObject> autocloselist = new List<GameObject>();
        private List<GameObject> sselist = new List<GameObject>();

        // 各種アクセサ
        public bool isLevelup { get { return (afterLevel_ > beforeLevel_); } }
        public int beforeLevel { get { return beforeLevel_; } }
        public int afterLevel { get { return afterLevel_; } }

        public bool done { get { return done_; } }

        RectTransform expGaugeTransform = null;

        void Start()
        {
            dmQuest quest = dmQuest.Instance;
            Api.Quest.Win win = quest.WinResult;
            dmPlayer player = dmPlayer.Instance;

            // ゲージ幅算出用個人情報作成
            //
            dmLevelupExpDataSet<dmLevelupPlayerData> playerTable = dmParams.PlayerTable();
            dmLevelupPlayerData beforeStat = playerTable.level(win.beforePlayer.level);
            dmLevelupPlayerData nowStat = playerTable.level(win.player.level);

            beforeLevel_ = win.beforePlayer.level;
            afterLevel_ = win.player.level;
            beforeTotal_ = win.beforePlayer.exp;
            afterTotal_ = win.player.exp;

            // 現在値、最大値、レベルアップにかかるexp算出
            //
            beforeExp_    = beforeTotal_ - playerTable.level(beforeLevel_).totalexp;
            afterExp_     = this.afterLevel_ >= dmParams.MaxPlayerLevel ? playerTable.level(dmParams.MaxPlayerLevel).exp : this.afterTotal_ - playerTable.level(this.afterLevel_).totalexp;
            getExp_       = afterTotal_ - beforeTotal_;
            beforeMaxExp_ = this.beforeLevel_ >= dmParams.MaxPlayerLevel ? getExp_ : playerTable.level(beforeLevel_ + 1).exp;
            afterMaxExp_  = this.afterLevel_ >= dmParams.MaxPlayerLevel ? getExp_ : playerTable.level(afterLevel_ + 1).exp;
            remainExp_ = this.afterLevel_ >= dmParams.MaxPlayerLevel ? 0 : playerTable.level(this.afterLevel_ + 1).totalexp - this.afterTotal_;

#if OUTPUT_DEBUGLOG
            dmDebug.Log("BEFORE => level:" + beforeLevel_ + ", exp:" + beforeExp_ + "/" + beforeMaxExp_);
            dmDebug.Log("AFTER  => level:" + afterLevel_ + ", exp:" + afterExp_ + "/" + afterMaxExp_);
            dmDebug.Log("GET EXP:" + getExp_ + ", REMAIN EXP:" + remainExp_);
#endif
            if (remainExp_ < 0)
            {
                remainExp_ = 0;
            }
            if (beforeExp_ < 0)
            {
                beforeExp_ = 0;
            }
            if (beforeExp_ > beforeMaxExp_)
            {
                beforeExp_ = beforeMaxExp_;
            }
            if (afterExp_ < 0)
            {
                afterExp_ = 0;
            }
            if(afterExp_ > afterMaxExp_)
            {
                afterExp_ = afterMaxExp_;
            }

            // Expゲージの初期化幅算出
            expGaugeTransform = ExpGaugeImage.GetComponent<RectTransform>();

            // Text系の初期化
            NameText.text = player.name;
            LevelText.text = "Lv " + beforeLevel_;
            GetExpText.text = "0";
            RemainExpText.text = (beforeMaxExp_ - beforeExp_).ToString();

            // 初期のゲージ幅算出
            CalcWidth(beforeLevel_, playerTable, (float)beforeExp_ / (float)beforeMaxExp_);

            // キャラを読み込んで開始
            StartCoroutine(LoadChara(quest));
        }

        void Update()
        {
            for (int i = autocloselist.Count - 1; i >= 0; i--)
            {
                var icon = autocloselist[i].GetComponentInChildren<Script_SpriteStudio_Root>();
                if (icon != null)
                {
                    icon.FunctionPlayEnd = (ScriptRoot, ControlObject) => {
                        return false;
                    };
                    autocloselist.RemoveAt(i);
                }
            }
        }

        IEnumerator LoadChara(dmQuest quest)
        {
            // ボイス用サウンドソースを初期化
            AudioSource winnerVoiceSource = GetComponent<AudioSource>();
            winnerVoiceSource.volume = dmVoice.volume;

            // 勝者デーモンをクエストから探してボイス再生
            dmQuestChara winner = FindWinnerDaemon(quest);
            dmVoiceScriptData script = winnerDaemonVoiceScript(winner);
            yield return script.Load();
            yield return script.Play(DrawTexture, winnerVoiceSource);
        }
        void DrawTexture(Texture2D texture)
        {
            if (texture != null)
            {
                Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
                CharaImage.sprite = sprite;
            }
        }

        dmQuestChara FindWinnerDaemon(dmQuest quest)
        {
            var enebyInstanceArray = new List<dmQuestChara>();

            // 敵デーモンを全て集める
            foreach (var floor in quest.map.floors)
            {
                foreach (var chara in floor.charas)
                {
                    // ヘルプキャラは除外
                    if (chara.isHelpChara) continue;
                    if (chara.spec.type == CharacterType.Enemy)
                    {
                        enebyInstanceArray.Add(chara);
                    }
                }
            }

            if (enebyInstanceArray.Count > 0)
            {
                return enebyInstanceArray[UnityEngine.Random.Range(0, enebyInstanceArray.Count)];
            }
            else
            {
                return null;
            }
        }

        dmResourceData WinnerDaemonGraphic(dmQuestChara chara)
        {
            if (chara != null)
            {
                return new dmResourceData("chara/", chara.chara.graphic_bundle_path("Lau"), chara.chara.graphic_asset_path("Lau"));
            }
            else
            {
                return new dmResourceData("chara/", dmBundleManager.ANRI_GRAPHIC_BUNDLE("Lau"), dmBundleManager.ANRI_GRAPHIC_ASSET("Lau"));
            }
        }

        dmVoiceScriptData winnerDaemonVoiceScript(dmQuestChara winner)
        {
            dmVoiceScriptData voice = null;
            if (winner != null)
            {
                voice = winner.spec.voices.Random(dmVoiceData.Type.Win, winner.spec.type, winner.chara.maten).voicescript;
            }
            else
            {
                voice = dmVoiceScriptDataSet.Instance.Find("D0000_Anri_0", dmBundleManager.ANRI_WIN_VOICESCRIPT_SITUATION);
            }
            return voice;
        }

        /// <summary>
        /// 演出を開始する
        /// </summary>
        /// <param name="call"></param>
        public void StartEffect(Action call)
        {
            runRoutine_ = StartCoroutine(RunEffect(call));
        }

        private Coroutine runRoutine_;

        IEnumerator RunEffect(Action call)
        {
            int level = 0;
            float ratio = 0.0f;
            bool levelup = false;

            var playerTable = dmParams.PlayerTable();
            var gauge = new dmGaugeBehaviour(this.beforeLevel, (float)beforeExp_ / (float)beforeMaxExp_, this.afterLevel, (float)afterExp_ / (float)afterMaxExp_, RoopTime);
            while (gauge.Update(ref level, ref ratio, ref levelup))
            {
                CalcWidth(level, playerTable, ratio);
                if (levelup)
                {
                    LevelText.text = "Lv " + (level + 1);
                    MakeLevelupEffect(level + 1 < afterLevel_);
                }
                yield return null;
            }

            // おまけで終了時の情報も設定しておく
            RemainExpText.text = (this.afterMaxExp_ - this.afterExp_).ToString();
            GetExpText.text = this.getExp_.ToString();

            this.done_ = true;

            if (call != null) call();
        }

        public void SetEnd()
        {
            if (this.runRoutine_ != null)
            {
                StopCoroutine(this.runRoutine_);
                this.runRoutine_ = null;
            }

            if (!this.done_)
            {
                this.done_ = true;
                var playerTable = dmParams.PlayerTable();
                this.CalcWidth(afterLevel, playerTable, (float)this.afterExp_ / (float)this.afterMaxExp_);
                LevelText.text = "Lv " + afterLevel;
                RemainExpText.text = (this.afterMaxExp_ - this.afterExp_).ToString();
                GetExpText.text = this.getExp_.ToString();
            }
        }

        float CalcRatio(float nowTime, float startTime, float baseRatio)
        {
            float restRatio = 1.0f - baseRatio;
            float time = restRatio * RoopTime;
            float processTime = nowTime - startTime;

            if (processTime >= time)
            {
                return 1.0f;
            }
            else
            {
                return processTime / RoopTime + baseRatio;
            }
        }

        void CalcWidth(int level, dmLevelupExpDataSet<dmLevelupPlayerData> ptable, float ratio)
        {
            if (level < dmParams.MaxPlayerLevel)
            {
                var stat = ptable.level(level + 1);
                int rest = (int)((float)stat.exp * (1.0f - ratio));
                RemainExpText.text = rest.ToString();

                int offset = (int)((float)stat.exp * ratio);
                int tmpGetExp = ptable.level(level).totalexp + offset;
                if (tmpGetExp < beforeTotal_)
                {
                    tmpGetExp = beforeTotal_;
                }
                GetExpText.text = (tmpGetExp - beforeTotal_).ToString();
            }
            else
            {
                // level100の場合は必ずゲージを満タンにする
                ratio = 1.0f;
                RemainExpText.text = "0";
                GetExpText.text = getExp_.ToString();
            }
            {
                float width = ratio * 382.4f;
                expGaugeTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            }
        }

        void MakeLevelupEffect(bool autoclose)
        {
            GameObject obj = GameObject.Instantiate(LevelupEffect, LevelupView.transform);
            obj.SetActive(true);
            if (autoclose == true)
            {
                autocloselist.Add(obj);
            }
            else
            {
                sselist.Add(obj);
            }
        }

        public void SetSpriteStudioEffect(bool visible)
        {
            foreach (var obj in sselist)
            {
                var icon = obj.GetComponentInChildren<Script_SpriteStudio_Root>();
                if (icon != null)
                {
                    icon.HideSetForce(0, !visible);
                }
            }
        }
    }
}
