/*
 * Builds and drives the summon button panels of a quest: it loads one button per deck entry,
 * handles clicks and map selection, and forwards phase events to every button. Load is a coroutine
 * that walks daemons, monsters, gimmicks and master skills in that order, hiding panel slots for
 * empty deck entries and registering each filled slot in the buttons map. After a button is
 * clicked, Update, Select and Cancel work on the pending button_: Select gathers chip positions
 * until the button's required count is reached, then commits it. A cursor object follows the mouse
 * while a selection is pending and is deleted when it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quest
{
    public class dmPanelController
    {
        private GameObject panel;
        private dmQuest quest;
        private bool loaded_;
        /// <summary>
        /// Maps each filled panel slot to its dmButton component. It is filled during loading and
        /// emptied by ClearObject; Dictionary.Add throws if the same slot object is registered
        /// twice.
        /// </summary>
        private Dictionary<GameObject, dmButton> buttons =
            new Dictionary<GameObject, dmButton>();
        private List<dmChipPos> selectList = new List<dmChipPos>();
        /// <summary>
        /// Number of chip positions already chosen for button_. It is reset to 0 when a selection
        /// starts.
        /// </summary>
        private int selecting_;
        /// <summary>
        /// Button whose selection is in progress, or null when none is pending.
        /// </summary>
        private dmButton button_;
        private dmCursor cursor_;
        /// <summary>
        /// Summon type at the moment the selection started; UpdateButton cancels the selection once
        /// the quest's summon type differs from it.
        /// </summary>
        private dmQuest.SummonType clickmode_;
        /// <summary>
        /// Set only when a master skill asset fails to load; it stops loaded_ from becoming true.
        /// </summary>
        private bool loadFailed_;

        public dmPanelController(dmQuest quest)
        {
            this.quest = quest;
            // GameObject.Find returns null when no active object has this name.
            this.panel = GameObject.Find("Panel");
        }

        public bool loaded { get => loaded_; }
        /// <summary>
        /// Derived from the pending button, not from the selection count.
        /// </summary>
        public bool selecting { get => button_ != null; }

        public int LoadPanelCount { get {
                return 0;
        }}
        /// <summary>
        /// Counts the non-null deck entries of all four kinds. For example, three daemon slots with
        /// one empty and two master skills give 2 + 2 = 4.
        /// </summary>
        public int LoadDataCount { get {
                int count = 0;
                count += LoadCharactersCount(quest, dmQuest.SummonType.Daemon);
                count += LoadCharactersCount(quest, dmQuest.SummonType.Monster);
                count += LoadCharactersCount(quest, dmQuest.SummonType.Gimmick);
                count += LoadCharactersCount(quest, dmQuest.SummonType.Master);
                return count;
        }}

        /// <summary>
        /// When run as a Unity coroutine, each yielded enumerator finishes before the next kind
        /// starts. A failed master skill load therefore leaves loaded false after the last step.
        /// </summary>
        public IEnumerator Load()
        {
            loadFailed_ = false;
            dmDebug.Pop("daemon");
            yield return LoadCharacters(quest, dmQuest.SummonType.Daemon);
            dmDebug.Pop("monster");
            yield return LoadCharacters(quest, dmQuest.SummonType.Monster);
            dmDebug.Pop("gimmick");
            yield return LoadCharacters(quest, dmQuest.SummonType.Gimmick);
            dmDebug.Pop("master");
            yield return LoadCharacters(quest, dmQuest.SummonType.Master);
            if (loadFailed_) yield break;
            this.loaded_ = true;
        }

        public void Instantiate()
        {
            foreach (var btn in this.buttons) {
                btn.Value.Instantiate();
            }
        }

        public void Update()
        {
            dmChipPos mpos = quest.MousePos2ChipPos();
            UpdateButton(mpos);
            UpdateCursor(mpos);
        }

        public void Click(GameObject gameObject)
        {
            StartButton(gameObject.GetComponent<dmButton>());
        }

        /// <summary>
        /// Tries to use the mouse's chip position as the next selection point. A refused position
        /// plays the NG sound and changes nothing.
        /// </summary>
        public void Select()
        {
            if (button_==null) return;
            dmChipPos mpos = quest.MousePos2ChipPos();
            if (button_.CanSelectable(quest, quest.floor, mpos, selecting_)) {
                quest.se.PlayTap();
                button_.Select(quest, quest.floor, mpos, selecting_);
                ++selecting_;
                // With a select count of 2, the first valid click leaves selecting_ at 1 and
                // recolours the cursor; the second brings it to 2 and commits.
                if (selecting_ >= button_.ChipPosSelectCount()) {
                    // Kept in a local so it can still be asked about reselecting after button_ is
                    // cleared.
                    dmButton button = button_;
                    button_.Commit(quest);
                    button_ = null;
                    // The cursor is closed first, so the restart below creates a fresh cursor
                    // through StartCursor.
                    CloseCursor();
                    if (button.CanReselect(quest)) {
                        // restart skips the CanClickable check, so a button that allows
                        // reselecting starts again without a new click.
                        StartButton(button, true);
                    }
                    quest.OnSummonDecide();
                } else {
                    if (cursor_ != null) cursor_.color = quest.GetCursorColor(selecting_);
                }
            } else {
                quest.se.PlayNg();
            }
        }

        public void Cancel()
        {
            if (button_ == null) return;
            button_.Cancel(quest);
            button_ = null;
            CloseCursor();
        }

        public void SetModeFinish()
        {
            foreach (var btn in this.buttons) {
                btn.Value.ExecFinish(quest);
            }
        }

        /// <summary>
        /// Any pending selection is cancelled before the new button is checked, so a refused click
        /// still drops the previous selection.
        /// </summary>
        private void StartButton(dmButton button, bool restart = false)
        {
            if (button_ != null) {
                button_.Cancel(quest);
                button_ = null;
            }
            if (button == null) return;
            if (!restart && !button.CanClickable(quest)) {
                quest.se.PlayNg();
                return;
            }
            // Buttons that need chip positions enter selection mode. Buttons that need none commit
            // at once.
            if (button.ChipPosSelectCount() > 0) {
                quest.se.PlayTap();
                StartCursor();
                button_ = button;
                clickmode_ = quest.summonType;
                selecting_ = 0;
            } else {
                quest.se.PlayTap();
                button.Commit(quest); // 召喚開始
            }
            quest.OnSummonButton();
        }

        private void UpdateButton(dmChipPos mpos)
        {
            // A change of summon type since the click cancels the pending selection before the
            // buttons run.
            if (button_ != null && clickmode_ != quest.summonType) {
                Cancel();
            }
            foreach (var p in buttons) {
                // Every button runs each frame, told whether it is the pending one and how many
                // positions are chosen; its grey-out state is recomputed from CanClickable.
                p.Value.Exec(quest, quest.floor, mpos, p.Value == button_, selecting_);
                p.Value.SetGrayoutMode(quest, !p.Value.CanClickable(quest));
            }
            if (button_ != null) {
                button_.Display(quest, quest.floor, mpos, selecting_);
            }
        }

        private void StartCursor()
        {
            // An existing cursor is reused and only its colour is reset for the current selection
            // step.
            if (cursor_ == null) {
                cursor_ = quest.MakeCursor(quest.MousePos2ChipPos(), true);
            }
            cursor_.color = quest.GetCursorColor(selecting_);
        }

        private void UpdateCursor(dmChipPos mpos)
        {
            if (cursor_==null) return;
            // The cursor is hidden, not deleted, while the mouse is outside the game field.
            cursor_.gameObject.SetActive(quest.InGameField(mpos));
            Vector3 worldpos = quest.map.ChipPos2World(mpos);
            worldpos.y += 0.1f;
            cursor_.transform.position = worldpos;
        }

        private void CloseCursor()
        {
            if (cursor_ != null) {
                cursor_.DeleteSelf();
                cursor_ = null;
            }
        }

        public void SetMeasureTrigger()
        {
            foreach (var btn in this.buttons) {
                btn.Value.SetMeasureTrigger(quest);
            }
        }

        public void ExecContinue(dmQuest quest)
        {
            foreach (var btn in this.buttons) {
                btn.Value.ExecContinue(quest);
            }
        }

        /// <summary>
        /// Uses the quest passed in, not the stored field. Buttons get their own cleanup first,
        /// then the map is emptied and the cursor removed.
        /// </summary>
        public void ClearObject(dmQuest quest)
        {
            foreach (var btn in this.buttons) {
                btn.Value.ClearObject(quest);
            }
            this.buttons.Clear();
            CloseCursor();
        }

        private int LoadMasterSkillCount(dmQuest quest)
        {
            int count = 0;
            foreach (var ms in quest.deck.masterskills()) {
                if (ms != null) {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// index follows the deck's master skill order and picks the matching slot in the master
        /// panel, so the panel must have at least as many slots as the deck has entries.
        /// </summary>
        private IEnumerator LoadMasterSkillButton(dmQuest quest)
        {
            int index = 0;
            foreach (var ms in quest.deck.masterskills()) {
                if (ms == null) {
                    quest.masterPanel.buttons[index].SetActive(false);
                    ++index;
                    continue;
                }
                bool ok = false;
                // A skill with no bundle needs nothing loaded. With a prefab, success means a
                // non-null object came back; otherwise the bundle load must report success and a
                // non-null bundle.
                if (ms.bundle == null) {
                    ok = true;
                } else if (ms.prefab != null) {
                    yield return dmBundleManager.Get().LoadPrefab("masterskill/",
                        ms.bundle, ms.prefab, (string prefix, string bundle, string prefab, GameObject obj) => {
                            if (obj != null) ok = true;
                        });
                } else {
                    yield return dmBundleManager.Get().LoadBundle("masterskill/",
                        ms.bundle, (string p, string b, AssetBundle ab, bool r, string m) => {
                            ok = r && (ab!=null);
                        });
                }
                // On failure the skill's name is stored as the error message and loading stops.
                // Buttons registered before this point stay in the map.
                if (!ok) {
                    dmPlayer.Instance.error = dmPlayer.Error.Network;
                    dmPlayer.Instance.errorMessage = ms.name;
                    loadFailed_ = true;
                    yield break; // 通信エラー
                }
                if (ms.se != null) {
                    yield return ms.se.Load();
                }
                if (ms.hiteffect != null) {
                    yield return ms.hiteffect.Load();
                }
                // Two skills also need extra assets loaded in advance; the illusion wall's
                // character model and prefab are looked up by element id.
                switch (ms.id) {
                    case "S0003_LeadStone":
                        yield return dmGuideStone.Load(); // 予め誘導石を読み込んでおく。
                        break;
                    case "S0005_IllusionWall":
                        {
                            dmElementData elem = dmElementDataSet.Get().Find("O9031_Illusion_Wall");
                            yield return dmBundleManager.Get().LoadCharaModel(elem);
                            yield return dmBundleManager.Get().LoadPrefab("model/", elem.bundle, elem.prefab);
                        }
                        break;
                }
                GameObject buttonObject = quest.masterPanel.buttons[index];
                var script = buttonObject.GetComponent<dmMasterSkillButton>();
                script.Init(quest, dmQuest.SummonType.Master, index);
                script.Setup(quest, ms, ms.level);
                buttons.Add(buttonObject, buttonObject.GetComponent<dmButton>());
                // Progress is reported once for each registered master skill.
                quest.UpdateLoadProgress();
                ++index;
            }
        }

        /// <summary>
        /// Mirrors LoadCharacters, so LoadDataCount matches what loading will register; master
        /// skills take their own counting path.
        /// </summary>
        private int LoadCharactersCount(dmQuest quest, dmQuest.SummonType summontype)
        {
            int count = 0;
            IEnumerable<dmCharacter> charas = null;
            switch (summontype) {
                case dmQuest.SummonType.Daemon:
                    {
                        charas = quest.deck.daemons();
                    }
                    break;
                case dmQuest.SummonType.Monster:
                    {
                        charas = quest.deck.monster();
                    }
                    break;
                case dmQuest.SummonType.Gimmick:
                    {
                        charas = quest.deck.gimmick();
                    }
                    break;
                case dmQuest.SummonType.Master:
                    {
                        return LoadMasterSkillCount(quest);
                    }
            }
            if (charas != null) {
                foreach (var chara in charas) {
                    if (chara != null) {
                        ++count;
                    }
                }
            }
            return count;
        }

        private IEnumerator LoadCharacters(dmQuest quest, dmQuest.SummonType summontype)
        {
            // For Master the loading is done by LoadMasterSkillButton and charas stays null, so
            // the loop below is skipped.
            IEnumerable<dmCharacter> charas = null;
            List<GameObject> panel = null;
            switch (summontype) {
                case dmQuest.SummonType.Daemon:
                    {
                        charas = quest.deck.daemons();
                        panel = quest.daemonPanel.buttons;
                    }
                    break;
                case dmQuest.SummonType.Monster:
                    {
                        charas = quest.deck.monster();
                        panel = quest.monsterPanel.buttons;
                    }
                    break;
                case dmQuest.SummonType.Gimmick:
                    {
                        charas = quest.deck.gimmick();
                        panel = quest.gimmickPanel.buttons;
                    }
                    break;
                case dmQuest.SummonType.Master:
                    {
                        yield return LoadMasterSkillButton(quest);
                    }
                    break;
            }
            if (charas!=null && panel!=null) {
                int index = 0;
                // Deck entries and panel slots are matched by position; an empty entry hides its
                // slot but still uses up an index.
                foreach (var chara in charas) {
                    if (chara == null) {
                        panel[index].SetActive(false);
                        ++index;
                        continue;
                    }
                    // The model load is started here and is not waited for inside this coroutine.
                    quest.asyncLoadManager.LoadModel(chara, true, true, true, false);
                    GameObject buttonObject = panel[index];
                    var script = buttonObject.GetComponent<dmCharacterButton>();
                    script.Init(quest, summontype, index);
                    script.Setup(chara);
                    buttons.Add(buttonObject, buttonObject.GetComponent<dmButton>());
                    ++index;
                }
            }
        }
    }
}
