/*
 * Holds the party scene's state: deck slot, tab, decide state, quest, degree and helper friend. It
 * is used both as that scene's setting and as a scene result. LoadDefault reads the result left by
 * the character list or skill list scene to set the changed flag and the scene to return to. It
 * then reuses the setting the scene controller already holds, or else builds a new one from the
 * saved JSON file. Only deck, tab and decide go to and from JSON; quest, degree and friend are
 * never saved.
 */
using UnityEngine;

namespace Party
{
    public class dmPartySetting : JsonTool.IJsonConvetable, dmSceneController.ISceneSetting, dmSceneController.ISceneResult
    {
        // パーティ決定状態
        public enum DecideState
        {
            Party, // パーティ選択中
            Quest, // クエスト決定中
            /// <summary>
            /// Normal shares Party's value, so the two compare equal and cannot be told apart once
            /// stored.
            /// </summary>
            Normal = Party, // 通常(パーティ選択中)
            /// <summary>
            /// Minus one keeps it apart from Party (0) and Quest (1).
            /// </summary>
            Unsolved = -1, // 未設定
        };

        /// <summary>
        /// ロードしたデフォルトデータを作る
        /// </summary>
        /// <param name="changed">変更かどうか</param>
        /// <returns>ロードしたセッティング</returns>
        public static dmPartySetting LoadDefault(ref bool changed, ref dmSceneController.ISceneSetting previous_scene)
        {
            // changed is only ever set to true here, never back to false, so the caller's starting
            // value stands when nothing changed. A character list result counts when it has a
            // selection and was not cancelled.
            dmCharaListResult charalist = dmSceneController.Instance.sceneResult as dmCharaListResult;
            if (charalist != null && charalist.select != null && !charalist.cancel)
            {
                changed = true;
            }

            dmSkillListResult skilllist = dmSceneController.Instance.sceneResult as dmSkillListResult;
            // A skill list result counts only when a slot was chosen (selectedNo not -1) and the
            // choice was committed.
            if (skilllist != null && skilllist.selectedNo != -1 && skilllist.commit)
            {
                changed = true;
            }

            if (charalist == null && skilllist == null)
            {
                previous_scene = dmSceneController.Instance.PreviousSceneSetting();
            }
            else if (charalist != null)
            {
                // The result's own changed flag also sets changed, even when the selection was
                // cancelled or not committed.
                if (charalist.changed)
                {
                    changed = true;
                }

                previous_scene = charalist.previousScene;
            }
            else if (skilllist != null)
            {
                if (skilllist.changed)
                {
                    changed = true;
                }

                previous_scene = skilllist.previousScene;
            }
            else
            {
                previous_scene = null;
            }

            // すでにロード済みならそれを探す
            dmPartySetting result = dmSceneController.Instance.sceneSettting as dmPartySetting;
            if (result != null)
            {
                result.tab = CardType.Daemon;
            }

            if (result != null && charalist != null)
            {
                // タブを制御
                if (charalist.optionCardType != CardType.Empty)
                {
                    result.tab = charalist.optionCardType;
                }
            }

            // This comes after the character list check, so a skill list return always ends on the
            // MasterSkill tab.
            if (result != null && skilllist != null)
            {
                result.tab = CardType.MasterSkill;
            }

            if (result != null)
            {
                // A missing quest or degree is only logged; the setting is still returned as it
                // is.
                if (result.quest == null || result.degree == null)
                {
                    Debug.Log("QUEST IS NULL");
                }
            }

            if (result != null)
            {
                // The reused setting keeps its deck, decide, quest, degree and friend untouched
                // and is not reread from file.
                return result;
            }
            
            // はじめてロードするので見つからない
            result = new dmPartySetting();
            // A fresh setting reads the file into itself. Tab is then forced to Daemon and decide
            // is replaced below, so of the saved fields only deck carries over.
            if (result.Load())
            {
                result.tab = CardType.Daemon;
            }
            else
            {
                // On a failed read deck is put back to 0, since Parse may already have written
                // deck before a later field failed.
                result.deck = 0;
                result.tab = CardType.Daemon;
            }

            if (charalist != null)
            {
                // タブを制御
                if (charalist.optionCardType != CardType.Empty)
                {
                    result.tab = charalist.optionCardType;
                }
            }

            if (skilllist != null)
            {
                result.tab = CardType.MasterSkill;
            }

            // Arriving from the friend choice scene starts the new setting in Quest state; any
            // other previous scene gives Party.
            if (dmSceneController.Instance.PreviousScene() == "02100_friendchoice")
            {
                result.decide = DecideState.Quest;
            }
            else
            {
                result.decide = DecideState.Party;
            }

            return result;
        }

        /// <summary>
        /// シーン名
        /// </summary>
        public string sceneName
        {
            get { return "04100_party"; }
        }

        /// <summary>
        /// 現在指定しているデッキ位置
        /// </summary>
        public int deck;

        /// <summary>
        /// 戻ったときにどのタブにいるか
        /// </summary>
        public CardType tab;

        /// <summary>
        /// パーティ決定状態
        /// </summary>
        public DecideState decide;

        /// <summary>
        /// クエスト内容
        /// </summary>
        public dmQuestData quest;

        /// <summary>
        /// クエスト段階
        /// </summary>
        public dmQuestData.dmDegreeData degree;

        /// <summary>
        /// ヘルプと相談場合にセットするフレンドデータ
        /// </summary>
        public Ready.dmReadyFriendData friend;

        /// <summary>
        /// JSON解析
        /// </summary>
        /// <param name="json">JSON</param>
        /// <returns>出来たらtrue</returns>
        public bool Parse(JSONObject json)
        {
            // All three fields must parse, in order, for true. A missing deck, tab or decide
            // returns false, though fields read before it are already written into this object.
            if (!json.IsObject)
            {
                return false;
            }

            if (!json.GetField(ref this.deck, "deck"))
            {
                return false;
            }

            if (!JsonTool.TryParse(json["tab"], ref this.tab))
            {
                return false;
            }

            if (!JsonTool.TryParse(json["decide"], ref this.decide))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        /// <param name="writer">書き込むときの対象</param>
        public void Write(JsonTool.Writer writer)
        {
            // Writes exactly the three keys Parse reads, so a saved file can be read back by Load.
            writer.BeginObject();
            writer.Write("deck", this.deck);
            writer.Write("tab", this.tab);
            writer.Write("decide", this.decide);
            writer.EndObject();
        }

        // セーブ対象のパス
        private string SettingPath
        {
            get
            {
                // Load and Save share this one path, so each Save replaces the file the next Load
                // reads.
                return "/party/setting.json";
            }
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <returns>ロード結果</returns>
        public bool Load()
        {
            // Passes this instance, so the values read land in its own fields rather than in a new
            // object.
            return JsonTool.LoadFromFile<dmPartySetting>(this.SettingPath, this);
        }

        /// <summary>
        /// セーブ
        /// </summary>
        /// <returns>セーブ結果</returns>
        public bool Save()
        {
            return JsonTool.WriteToFile<dmPartySetting>(this.SettingPath, this);
        }
    }

} // Party
