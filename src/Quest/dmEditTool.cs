/*
 * Runs an in-game quest editing and debug tool as a per-frame mode machine. A request to switch
 * modes, whether from the mode setter, from UI buttons through OnButtonClick or from an Exec
 * handler, only records next_. Update applies the switch at the start of the following frame
 * through UpdateMode, which tears down the cursor and panels, and then calls the Exec handler for
 * the current mode. Handlers use modechange_ to run their setup only on the first frame of their
 * mode. Modes that need a clicked character or chip start the SelectQuestChara coroutine, then
 * poll committed_, cancelled_, qchara_ and qpos, which the coroutine and the list-panel callbacks
 * fill in.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quest
{
    public class dmEditTool : MonoBehaviour
    {
        /// <summary>
        /// mode_ is the mode being run this frame and next_ the requested one; they differ only
        /// between a ChangeMode call and the next Update.
        /// </summary>
        [SerializeField]
        private Mode mode_;
        private Mode next_;

        /// <summary>
        /// Holds the character picked in MoveTargetChara, because UpdateMode clears qchara_ when
        /// the mode switches to MoveTargetPos.
        /// </summary>
        private dmQuestChara moveTargetChara;

        [SerializeField]
        private GameObject menuPanel;

        [SerializeField]
        private GameObject elemPanel;

        [SerializeField]
        private GameObject cheatQuestPanel;

        [SerializeField]
        private GameObject selectQuestCharaPanel;

        [SerializeField]
        private RectTransform selectQuestCharaListView;

        [SerializeField]
        private GameObject selectQuestCharaListItem;

        [SerializeField]
        private GameObject cheatCharaPanel;

        [SerializeField]
        private dmTriggerPanel triggerPanel;

        [SerializeField]
        private dmTriggerTargetPanel triggerTargetPanel;

        /// <summary>
        /// Member names double as the strings UI buttons pass to OnButtonClick, so renaming a
        /// member breaks any button that still sends the old name.
        /// </summary>
        public enum Mode
        {
            Init,
            Menu,

            CheatQuest,
            CheatChara,
            EditQuest,

            CreateDegree,
            DeleteDegree,
            EditDegree,

            CreateFloor,
            DeleteFloor,
            EditFloor,

            CreateTransporter,
            DeleteTransporter,
            EditTransporter,

            CreateObstacle,
            DeleteObstacle,
            EditObstacle,

            CreateGate,
            DeleteGate,
            EditGate,

            EditFirstFees,
            EditChallenges,

            CreateSubChara,
            DeleteSubChara,
            EditSubChara,

            CreateWave,
            DeleteWave,
            EditWave,

            CreateEnemy,
            DeleteEnemy,
            EditEnemy,

            MoveTargetChara,
            MoveTargetPos,

            TriggerList,
            TriggerTarget,
            TriggerChara,

            Export,
            Exit,
        }

        /// <summary>
        /// Setting only queues the mode, while reading returns the mode still running, so code that
        /// sets mode and reads it in the same frame sees the old value.
        /// </summary>
        public Mode mode
        {
            set
            {
                ChangeMode(value);
            }
            get
            {
                return mode_;
            }
        }

        /// <summary>
        /// True only on the first Update frame after a mode switch, and on the very first frame,
        /// since Update clears it at the end of every frame.
        /// </summary>
        private bool modechange_ = true;

        private void ChangeMode(Mode newmode)
        {
            next_ = newmode;
        }

        /// <summary>
        /// Clears per-mode state before the new mode runs: the cursor object, the picked element
        /// character and quest character, and four of the panels. selectQuestCharaPanel and the
        /// trigger panels are not touched here, so the modes that open them must close them.
        /// </summary>
        private void UpdateMode()
        {
            if(cursor_ != null) GameObject.Destroy(cursor_.gameObject);
            mode_ = next_;
            modechange_ = true;
            qchara_ = null;
            chara_ = null;
            cursor_ = null;
            menuPanel.SetActive(false);
            elemPanel.SetActive(false);
            cheatQuestPanel.SetActive(false);
            cheatCharaPanel.SetActive(false);
        }

        // Use this for initialization
        void Start()
        {
            mode = Mode.Init;
        }

        // Update is called once per frame
        void Update()
        {
            if (mode_ != next_)
            {
                UpdateMode();
            }
            // Handlers run after the switch is applied, so a mode set by a handler takes effect on
            // the next frame, with modechange_ true then.
            switch (mode)
            {
                case Mode.Init: ExecInit(); break;
                case Mode.Menu: ExecMenu(); break;

                case Mode.CheatQuest: ExecCheatQuest(); break;
                case Mode.CheatChara: ExecCheatChara(); break;
                case Mode.EditQuest: ExecEditQuest(); break;


                case Mode.CreateDegree: ExecCreateDegree(); break;
                case Mode.DeleteDegree: ExecDeleteDegree(); break;
                case Mode.EditDegree: ExecEditDegree(); break;


                case Mode.CreateFloor: ExecCreateFloor(); break;
                case Mode.DeleteFloor: ExecDeleteFloor(); break;
                case Mode.EditFloor: ExecEditFloor(); break;


                case Mode.CreateTransporter: ExecCreateTransporter(); break;
                case Mode.DeleteTransporter: ExecDeleteTransporter(); break;
                case Mode.EditTransporter: ExecEditTransporter(); break;

                case Mode.CreateObstacle: ExecCreateObstacle(); break;
                case Mode.DeleteObstacle: ExecDeleteObstacle(); break;
                case Mode.EditObstacle: ExecEditObstacle(); break;

                case Mode.CreateGate: ExecCreateGate(); break;
                case Mode.DeleteGate: ExecDeleteGate(); break;
                case Mode.EditGate: ExecEditGate(); break;


                case Mode.EditFirstFees: ExecEditFirstFees(); break;
                case Mode.EditChallenges: ExecEditChallenges(); break;


                case Mode.CreateSubChara: ExecCreateSubChara(); break;
                case Mode.DeleteSubChara: ExecDeleteSubChara(); break;
                case Mode.EditSubChara: ExecEditSubChara(); break;
 

                case Mode.CreateWave: ExecCreateWave(); break;
                case Mode.DeleteWave: ExecDeleteWave(); break;
                case Mode.EditWave: ExecEditWave(); break;


                case Mode.CreateEnemy: ExecCreateEnemy(); break;
                case Mode.DeleteEnemy: ExecDeleteEnemy(); break;
                case Mode.EditEnemy: ExecEditEnemy(); break;


                case Mode.MoveTargetChara: ExecMoveTargetChara(); break;
                case Mode.MoveTargetPos: ExecMoveTargetPos(); break;


                case Mode.TriggerList: ExecTriggerList(); break;
                case Mode.TriggerTarget: ExecTriggerTarget(); break;
                case Mode.TriggerChara: ExecTriggerChara(); break;

                case Mode.Export: ExecExport(); break;
                case Mode.Exit: ExecExit(); break;
            }
            // Whichever mode owns a cursor, the cursor follows the mouse: it snaps to the chip
            // under the pointer, sits 0.1 above it on y, and is hidden while that chip is outside
            // the field.
            if(cursor_)
            {
                var pos = dmQuest.Instance.MousePos2ChipPos();
                cursor_.gameObject.SetActive(dmQuest.Instance.InGameField(pos));
                {
                    var world = dmQuest.Instance.map.ChipPos2World(pos);
                    world.y += 0.1f;
                    cursor_.transform.position = world;
                }
            }
            modechange_ = false;
        }

        /// <summary>
        /// Puts the quest into a suspended, non-interactive state for editing and moves on to the
        /// menu on the next frame; ExecExit undoes both calls.
        /// </summary>
        private void ExecInit()
        {
            dmQuest.Instance.SetInteractive(false);
            dmQuest.Instance.SetSuspended();
            mode = Mode.Menu;
        }

        private void ExecMenu()
        {
            if(modechange_)	menuPanel.SetActive(true);
        }

        private void ExecCheatQuest()
        {
            if(modechange_)
            {
                cheatQuestPanel.GetComponent<dmCheatQuestPanel>().Initialize();
                cheatQuestPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Waits for a character pick, and a cancelled or empty pick returns to the menu. On a pick
        /// the character panel is bound and shown, and committed_ is cleared so the binding runs
        /// once; the mode then stays until OnCommitCharaPanel goes back to the menu.
        /// </summary>
        private void ExecCheatChara()
        {
            if (modechange_) AwakeSelectQuestChara();
            if (!committed_) return;
            if (cancelled_ || qchara_ == null)
            {
                mode = Mode.Menu;
                return;
            }
            cheatCharaPanel.GetComponent<dmCharaPanel>().chara = qchara_;
            cheatCharaPanel.SetActive(true);
            committed_ = false;
        }

        private void ExecEditQuest()
        {
            // Do nothing
        }

        private void ExecCreateDegree()
        {
            // Do nothing
        }

        private void ExecDeleteDegree()
        {
            // Do nothing
        }

        private void ExecEditDegree()
        {
            // Do nothing
        }

        private void ExecCreateFloor()
        {
            // Do nothing
        }

        private void ExecDeleteFloor()
        {
            // Do nothing
        }

        private void ExecEditFloor()
        {
            // Do nothing
        }

        private void ExecCreateTransporter()
        {
            // Do nothing
        }

        private void ExecDeleteTransporter()
        {
            // Do nothing
        }

        private void ExecEditTransporter()
        {
            // Do nothing
        }

        /// <summary>
        /// Shows elemPanel and waits until OnElemCreateClick supplies chara_. It then swaps the
        /// panel for a cursor and places the obstacle on the first mouse press over an empty chip.
        /// </summary>
        private void ExecCreateObstacle()
        {
            if(modechange_	)
            {
                // cancelled_ is shared with character selection, so it is reset here to keep a
                // leftover cancel from ending this mode at once.
                cancelled_ = false;
                elemPanel.SetActive(true);
            }
            if(cancelled_)
            {
                cancelled_ = false;
                mode = Mode.Menu;
                return;
            }
            // chara_ stays null until the panel's create button is clicked after the panel has
            // built a character by load or update.
            if(chara_ != null && cursor_ == null)
            {
                elemPanel.SetActive(false);
                cursor_ = dmQuest.Instance.MakeCursor(dmChipPos.zero, true);
            }
            if(cursor_ && Input.GetMouseButton(0))
            {
                var chipPos = dmQuest.Instance.MousePos2ChipPos();
                // Floors are indexed by the chip position's y component. A press over an occupied
                // chip does nothing, and the mode keeps waiting for another press.
                var qchar = dmQuest.Instance.map.floors[chipPos.y].charamap(chipPos);
                if(qchar == null)
                {
                    // The obstacle is added both to the floor's spec obstacle list and, as a
                    // spawned object, to the runtime floor's character list, so the two stay in
                    // step.
                    var data = new dmFloorData.dmObstacleData(chara_.elementNo, chipPos, chara_.maxHp);
                    dmQuest.Instance.map.spec.floors[chipPos.y].obstacles.Add(data);
                    var obs = Quest.dmQuestChara.CreateObject(dmQuest.Instance, dmCharacter.CreateObstacle(data), "model/", chara_.elem.bundle, chara_.elem.prefab,
                        chipPos);
                    obs.SetupObstacle(data);
                    dmQuest.Instance.map.floors[chipPos.y].charas.Add(obs);
                    ChangeMode(Mode.Menu);
                }
            }
        }

        /// <summary>
        /// Removes the first spec obstacle whose chip position equals the picked character's, then
        /// marks that character for removal. A pick with no matching obstacle, or no pick at all,
        /// changes nothing; the mode returns to the menu either way.
        /// </summary>
        private void ExecDeleteObstacle()
        {
            if (modechange_)	AwakeSelectQuestChara();
            if (!committed_) return;
            if (qchara_ != null)
            {
                var chipPos = qchara_.chipPos;
                for (var ii = 0; ii < dmQuest.Instance.map.spec.floors[chipPos.y].obstacles.Count; ii++)
                {
                    var obstacle = dmQuest.Instance.map.spec.floors[chipPos.y].obstacles[ii];
                    if (obstacle.chipPos == chipPos)
                    {
                        dmQuest.Instance.map.spec.floors[chipPos.y].obstacles.RemoveAt(ii);
                        qchara_.SetState(Quest.dmQuestChara.State.Remove);
                        qchara_ = null;
                        break;
                    }
                }
            }
            mode = Mode.Menu;
        }

        private void ExecEditObstacle()
        {
            if (modechange_)	AwakeSelectQuestChara();
            if (!committed_) return;
            if (qchara_ == null)
            {
                mode = Mode.Menu;
                return;
            }
        }

        private void ExecCreateGate()
        {
            if (modechange_) elemPanel.SetActive(true);
        }

        private void ExecDeleteGate()
        {
            // Do nothing
        }

        private void ExecEditGate()
        {
            // Do nothing
        }

        private void ExecEditFirstFees()
        {
            // Do nothing
        }

        private void ExecEditChallenges()
        {
            // Do nothing
        }

        private void ExecCreateSubChara()
        {
            if (modechange_) elemPanel.SetActive(true);
        }

        private void ExecDeleteSubChara()
        {
            // Do nothing
        }

        private void ExecEditSubChara()
        {
            // Do nothing
        }

        private void ExecCreateWave()
        {
            // Do nothing
        }

        private void ExecDeleteWave()
        {
            // Do nothing
        }

        private void ExecEditWave()
        {
            // Do nothing
        }

        private void ExecCreateEnemy()
        {
            if (modechange_) elemPanel.SetActive(true);
        }

        private void ExecDeleteEnemy()
        {
            // Do nothing
        }

        private void ExecEditEnemy()
        {
            // Do nothing
        }

        /// <summary>
        /// Chip position of the last click read by SelectQuestChara, whether or not a character
        /// stood there; MoveTargetPos uses it as the destination.
        /// </summary>
        private dmChipPos qpos;

        /// <summary>
        /// Toggles a character's move target. A character that already has one has it reset;
        /// otherwise the character is stored and the tool moves on to picking the destination.
        /// </summary>
        private void ExecMoveTargetChara()
        {
            if (modechange_)
            {
                dmDebug.Pop("キャラクターを選択してください");
                AwakeSelectQuestChara();
            }
            if (!committed_) return;
            if (qchara_ != null)
            {
                if (qchara_.HasPrimaryTarget)
                {
                    qchara_.ResetPrimaryTarget();
                    mode = Mode.Menu;
                    dmDebug.Pop("移動先をリセットしました");
                }
                else
                {
                    moveTargetChara = qchara_;
                    mode = Mode.MoveTargetPos;
                }
            }
            else
            {
                mode = Mode.Menu;
            }
        }

        /// <summary>
        /// Reuses character selection only to capture a clicked chip in qpos, ignoring qchara_ and
        /// cancelled_, so an empty chip is a valid destination. The character's attack is cancelled
        /// before the new target is set.
        /// </summary>
        private void ExecMoveTargetPos()
        {
            if (moveTargetChara == null)
            {
                mode = Mode.Menu;
                return;
            }
            if (modechange_)
            {
                dmDebug.Pop("移動先を選択してください");
                AwakeSelectQuestChara();
            }
            if (!committed_) return;
            dmDebug.Pop("移動先を設定しました");
            moveTargetChara.CancelAttack();
            moveTargetChara.SetupPrimaryTarget(qpos,true);
            moveTargetChara = null;
            mode = Mode.Menu;
        }

        /// <summary>
        /// Waits for the trigger panel to finish. With a trigger picked, its target panel is set up
        /// with a fresh target for that trigger (index -1, genre All) and the tool switches to
        /// TriggerTarget. Back leaves nothing picked and returns to the menu.
        /// </summary>
        private void ExecTriggerList()
        {
            if (modechange_)
            {
                triggerPanel.Setup();
                triggerPanel.gameObject.SetActive(true);
            }
            if(triggerPanel.done)
            {
                triggerPanel.gameObject.SetActive(false);
                if(triggerPanel.selected != null)
                {
                    var target = new dmTriggerTarget(-1,triggerPanel.selected.trigger,dmTriggerData.Genre.All, null,0,null,0,null);
                    triggerPanel.targetPanel.Setup(target,false,false,false,false,false,false);
                    mode = Mode.TriggerTarget;
                }
                else
                {
                    mode = Mode.Menu;
                }
            }
        }

        /// <summary>
        /// The target panel decides where to go next through its mode property; ExecTriggerChara
        /// comes back here after a pick.
        /// </summary>
        private void ExecTriggerTarget()
        {
            if (modechange_)
            {
                triggerTargetPanel.gameObject.SetActive(true);
            }
            if (triggerTargetPanel.done)
            {
                triggerTargetPanel.gameObject.SetActive(false);
                mode = triggerTargetPanel.mode;
            }
        }

        /// <summary>
        /// Keeps restarting selection until a character is picked, then passes its objectNo to the
        /// target panel and returns to TriggerTarget.
        /// </summary>
        private void ExecTriggerChara()
        {
            if (modechange_)
            {
                dmDebug.Pop("キャラクターを選択してください");
                AwakeSelectQuestChara();
            }
            if (!committed_) return;
            if(qchara_ == null || cancelled_)
            {
                AwakeSelectQuestChara();
                return;
            }
            {
                triggerTargetPanel.Setup(qchara_.objectNo);
                mode = Mode.TriggerTarget;
            }
        }

        private void ExecExport()
        {
            // Do nothing
        }

        /// <summary>
        /// Restores the quest and resets both mode fields to Init directly, bypassing UpdateMode,
        /// so the next time this object is enabled Update runs ExecInit again without a switch.
        /// Deactivating the object stops Update calls.
        /// </summary>
        private void ExecExit()
        {
            dmQuest.Instance.SetInteractive(true);
            dmQuest.Instance.SetResume();
            mode_ = Mode.Init;
            next_ = Mode.Init;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The button string must match a Mode member name exactly, case included, and a numeric
        /// string is also accepted as the enum value. Unknown or null names throw exceptions
        /// derived from ArgumentException; these are swallowed, so the mode is left unchanged.
        /// </summary>
        public void OnButtonClick(string button)
        {
            try
            {
                ChangeMode((Mode)Enum.Parse(typeof(Mode), button));
            }
            catch (ArgumentException)
            {
            }
        }

        dmCharacter chara_;
        dmCursor cursor_;
        /// <summary>
        /// Called by elemPanel's create button. It takes the character the panel last built, which
        /// is still null if nothing was loaded.
        /// </summary>
        public void OnElemCreateClick()
        {
            var elemSelector = elemPanel.GetComponent<dmElemPanel>();
            if (elemSelector == null)
            {
                return;
            }
            chara_ = elemSelector.chara;
        }

        bool committed_;
        bool cancelled_;
        /// <summary>
        /// ExecCreateObstacle reads this on its next frame and returns to the menu.
        /// </summary>
        public void OnElemCreateCancelClick()
        {
            cancelled_ = true;
        }

        /// <summary>
        /// Resets the pick state before starting the coroutine, so handlers polling committed_ do
        /// not act on the previous pick.
        /// </summary>
        private void AwakeSelectQuestChara()
        {
            qchara_ = null;
            committed_ = false;
            cancelled_ = false;
            StartCoroutine(SelectQuestChara());
        }

        private void CleanupSelectQuestChara()
        {
            qchara_ = null;
            committed_ = false;
            cancelled_ = false;
        }

        private dmQuestChara qchara_;
        private bool waitSelectQuestChara;
        /// <summary>
        /// Creates a cursor, waits for a mouse press and then resolves it. The chip's characters
        /// form a chain walked through charamap and nextchara. None commits with a cancel, one
        /// commits that character, and several open a list panel that waits for
        /// OnCommitSelectQuestChara or OnCancelSelectQuestChara.
        /// </summary>
        IEnumerator SelectQuestChara()
        {
            cursor_ = dmQuest.Instance.MakeCursor(dmChipPos.zero, true);
            // Skipping five frames keeps a mouse button still held from the click that chose this
            // mode from being read as the pick.
            for (int ii = 0; ii < 5; ii++)
            {
                yield return null;
            }
            while (true)
            {
                if (Input.GetMouseButton(0)) break;
                yield return null;
            }
            // Example: two characters stacked on the clicked chip give found 2 and take the list
            // path; an empty chip gives found 0.
            int found = 0;
            qpos = dmQuest.Instance.MousePos2ChipPos();
            // Characters are looked up on the current floor, not through map.floors by chip y as
            // obstacle creation does.
            for (var ii = dmQuest.Instance.floor.charamap(qpos); ii != null; ii = ii.nextchara(qpos))
            {
                found++;
            }
            if (found > 1)
            {
                for (var ii = dmQuest.Instance.floor.charamap(qpos); ii != null; ii = ii.nextchara(qpos))
                {
                    var view = Instantiate(selectQuestCharaListItem, selectQuestCharaListView);
                    view.GetComponent<dmSelectCharaItem>().chara = ii;
                    view.SetActive(true);
                }
                qchara_ = null;
                waitSelectQuestChara = true;
                selectQuestCharaPanel.SetActive(true);
                while (waitSelectQuestChara)
                {
                    yield return null;
                }
                // Clones are destroyed while the panel is still active. After SetActive(false)
                // every child would report activeInHierarchy false and none would be removed.
                // Children that are already inactive are kept.
                for (int ii = selectQuestCharaListView.childCount-1; ii >= 0; ii--)
                {
                    var child = selectQuestCharaListView.GetChild(ii);
                    if (child.gameObject.activeInHierarchy)
                    {
                        GameObject.Destroy(child.gameObject);
                    }
                }
                selectQuestCharaPanel.SetActive(false);
                committed_ = true;
                // Closing the list without choosing leaves qchara_ null, which is reported as a
                // cancel. prev is cleared so the next list starts with no highlighted item.
                cancelled_ = qchara_ == null;
                prev = null;
            }
            else if (found == 1)
            {
                qchara_ = dmQuest.Instance.floor.charamap(qpos);
                committed_ = true;
                cancelled_ = false;
            }
            else
            {
                qchara_ = null;
                committed_ = true;
                cancelled_ = true;
                
            }
        }
        /// <summary>
        /// Item highlighted in the current list, kept so the next click can restore its normal
        /// color.
        /// </summary>
        private dmSelectCharaItem prev;
        public void OnClickSelectQuestChara(dmSelectCharaItem item)
        {
            if(prev != null)
            {
                prev.OnNormalItem();
            }
            item.OnSelectItem();
            qchara_ = item.chara;
            prev = item;
        }

        /// <summary>
        /// Commit is ignored until an item has been clicked, so the list stays open.
        /// </summary>
        public void OnCommitSelectQuestChara()
        {
            if (qchara_ == null)
            {
                return;
            }
            waitSelectQuestChara = false;
        }

        public void OnCancelSelectQuestChara()
        {
            qchara_ = null;
            waitSelectQuestChara = false;
        }

        /// <summary>
        /// Called when the character panel finishes; returns the tool to the menu.
        /// </summary>
        public void OnCommitCharaPanel()
        {
            mode = Mode.Menu;
        }


    }
}
