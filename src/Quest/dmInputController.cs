/*
 * Turns quest-screen mouse and touch input into game actions each frame. Update allows input only
 * in the Ready and Run quest states and while no outside caller has disabled it. A slot gesture
 * armed by OnDownSlotButton then takes the frame through the nested PadActionData, whose callbacks
 * (wired in the constructor) open the slot menu and pick a summon panel by flick angle or by the
 * slot under a swipe's end. Without an active gesture, UpdateTouchAction turns one pointer into
 * horizontal camera drags, character-detail clicks and vertical floor flicks, and turns two
 * fingers into pinch zoom.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quest
{
	public class dmInputController
	{
        /// <summary>
        /// Pointer travel in screen pixels below which a release counts as a click rather than a
        /// flick.
        /// </summary>
        private const float ClickRange = 10f;
        /// <summary>
        /// Squared form of ClickRange (100), compared against sqrMagnitude so no square root is
        /// needed; a release 6 px right and 7 px up gives 36 + 49 = 85 and counts as a click.
        /// </summary>
        private const float SqrtClickRange = ClickRange * ClickRange;
        private const float touchStationaryDist = 5.0f;
        /// <summary>
        /// World units per second the camera moves along its forward axis while a pinch continues;
        /// the pinch handlers multiply it by Time.deltaTime.
        /// </summary>
        private const float ZoomSpeed = 9.0f;
        /// <summary>
        /// Bounds for the accumulated forward offset in zoom: 0 is the starting camera position and
        /// 3.3 is the furthest the camera may move forward.
        /// </summary>
        private const float ZoomMax = 3.3f;
        private const float ZoomMin = 0.0f;
        /// <summary>
        /// Outcome of a slot gesture: Flick while the pointer stays near its initial direction,
        /// Swipe once it strays, and Calcel for a gesture that ends without an action.
        /// </summary>
        enum PadActionMode
        {
            Swipe,
            Flick,
            Calcel,
        }
        /// <summary>
        /// Which slot is highlighted during a swipe; None hides every arrow and the swipe animator.
        /// </summary>
        enum SwipeType
        {
            Daemon,
            Monster,
            Gimmick,
            Master,
            None,
        }
        /// <summary>
        /// Per-gesture state for a press that starts on a slot button. It is a struct held in a
        /// field and mutated through that field, so copying it to a local and calling Setup, Update
        /// or Cancel on the copy would leave the stored gesture unchanged.
        /// </summary>
        struct PadActionData
        {
            public System.Action OnStart;
            public System.Action<PadActionMode> OnFinish;
            public System.Action<Vector3> OnSwipeMoving;
            public System.Action<Vector3, Vector3> OnSwipe;
            public System.Action<Vector3, Vector3> OnFlick;

            /// <summary>
            /// Starts as Flick and switches only one way, to Swipe; nothing switches it back within
            /// a gesture.
            /// </summary>
            PadActionMode mode;
            Vector3 startPos;
            float minflick;
            int counter;
            /// <summary>
            /// Slope dy/dx of the gesture's initial direction, sampled on the third Update, used to
            /// predict where a straight flick would be.
            /// </summary>
            float ratio;
            /// <summary>
            /// True from Setup until the gesture finishes or is dropped; while false, Update
            /// returns false and the controller falls back to ordinary touch handling.
            /// </summary>
            bool active;
            /// <summary>
            /// Marks the first Update after Setup, which confirms the button is still held before
            /// announcing the start.
            /// </summary>
            bool first;
            /// <summary>
            /// Set by Cancel and consumed on a later Update, so the cancel callback runs inside the
            /// frame loop.
            /// </summary>
            bool cancel;
            /// <summary>
            /// Vertical distance in pixels the pointer may stray from the line predicted by the
            /// sampled slope before a flick becomes a swipe.
            /// </summary>
            const float FlickLimit = 50.0f;
            /// <summary>
            /// Frames still to wait before the direction is sampled; it is also logged when the
            /// gesture ends.
            /// </summary>
            public int GetCount
			{
                get { return counter; }
			}
            /// <summary>
            /// Arms a new gesture at the press position; counter 3 makes the third Update the one
            /// that samples the direction.
            /// </summary>
            public void Setup(Vector3 pos, float minflicklimit)
            {
                mode = PadActionMode.Flick;
                startPos = pos;
                minflick = minflicklimit;
                counter = 3;
                first = true;
                cancel = false;
                active = true;
            }
            /// <summary>
            /// Only requests a cancel; the Calcel callback fires on a later Update, and nothing
            /// happens when no gesture is active.
            /// </summary>
            public void Cancel()
            {
                if(active == false)
                {
                    return;
                }
                cancel = true;
            }
            /// <summary>
            /// Advances the gesture by one frame. Returns false only when no gesture is active or
            /// the button was already up on the first frame, which tells the caller to run ordinary
            /// touch handling; the frame that ends a gesture still returns true.
            /// </summary>
            public bool Update()
            {
                if(active == false)
                {
                    return false;
                }
                if(first)
                {
                    // If the button was released before the first Update, the gesture is dropped
                    // silently: neither the start nor the finish callback fires.
                    if (Input.GetMouseButton(0) == false)
                    {
                        active = false;
                        return false;
                    }
                    first = false;
                    if (OnStart != null)
                    {
                        OnStart();
                    }
                }
                else if(cancel)
                {
                    // A cancel requested before the first Update waits until after OnStart has
                    // fired, so every announced start gets a matching OnFinish(Calcel).
                    cancel = false;
                    active = false;
                    if(OnFinish != null)
                    {
                        OnFinish(PadActionMode.Calcel);
                    }
                    return true;
                }
                if (Input.GetMouseButton(0))
                {
                    var pos = Input.mousePosition;
                    // Waits out the first frames of the press so the sampled direction reflects
                    // real movement; the early return skips the flick and swipe checks until then.
                    if(counter > 0)
                    {
                        if (--counter > 0)
                        {
                            return true;
                        }
                        // Direction from the press point to the pointer on the sampling frame;
                        // zero x movement yields slope 0, which is treated as a horizontal line.
                        var d = pos - startPos;
                        ratio = (d.x == 0.0f) ? 0.0f : (d.y / d.x);
                    }
                    if (mode == PadActionMode.Flick)
                    {
                        // Predicted y if the pointer had kept the sampled slope through startPos.
                        // Example: start (100,100), sampled at (110,120) gives ratio 2; at
                        // (150,140) the line predicts 200, so the drift is 60 > 50 and the gesture
                        // becomes a swipe, while at (150,150) the drift of exactly 50 keeps it a
                        // flick.
                        var flicky = ((pos.x - startPos.x) * ratio) + startPos.y;
                        var dist = Mathf.Abs(pos.y - flicky);
                        if (dist > FlickLimit)
                        {
                            if (OnSwipeMoving != null)
                            {
                                OnSwipeMoving(pos);
                            }
                            // From here on, every held frame reports the pointer through
                            // OnSwipeMoving for slot highlighting.
                            mode = PadActionMode.Swipe;
                        }
                    }
                    else
                    {
                        if (OnSwipeMoving != null)
                        {
                            OnSwipeMoving(pos);
                        }
                    }
                }
                else
                {
                    // Button released: the gesture ends this frame whatever its mode.
                    active = false;

                    var endPos = Input.mousePosition;
                    var move = endPos - startPos;
                    if (mode == PadActionMode.Flick)
                    {
                        // A flick needs at least 5 px of total travel (squared length 25); shorter
                        // releases count as a cancel. OnFinish runs before OnFlick, so the
                        // end-of-gesture reset happens before a panel is chosen.
                        if (move.sqrMagnitude >= 25)
                        {
                            if (OnFinish != null)
                            {
                                OnFinish(PadActionMode.Flick);
                            }
                            if (OnFlick != null)
                            {
                                OnFlick(endPos, move);
                            }
                        }
                        else
                        {
                            if (OnFinish != null)
                            {
                                OnFinish(PadActionMode.Calcel);
                            }
                        }
                    }
                    else
                    {
                        // A swipe ends with OnFinish(Swipe) followed by OnSwipe, which picks the
                        // target from the UI object under the release point.
                        if (OnFinish != null)
                        {
                            OnFinish(PadActionMode.Swipe);
                        }
                        if (OnSwipe != null)
                        {
                            OnSwipe(endPos, move);
                        }
                    }
                }
                return true;
            }
            /// <summary>
            /// Ends the gesture at once, outside Update, and clears any pending cancel;
            /// OnFinish(Calcel) fires only if a gesture was active and a handler is set, checked
            /// before active is cleared.
            /// </summary>
            public void SetFinish()
            {
                var wasActive = active && (OnFinish != null);
                cancel = false;
                active = false;
                if (wasActive)
                {
                    OnFinish(PadActionMode.Calcel);
                }
            }
        }
        /// <summary>
        /// The one slot gesture this controller tracks; its callbacks are assigned in the
        /// constructor.
        /// </summary>
        PadActionData padactionData = new PadActionData();
        /// <summary>
        /// Gate set from outside through SetInteractive, combined with interactive_, which Update
        /// derives from the quest state.
        /// </summary>
        bool outerinteractive_ = true;
        /// <summary>
        /// Screen position where the current single-pointer drag began; with prevPos_ (the previous
        /// frame's position), it decides click versus flick, while prevPos_ gives per-frame drag
        /// deltas.
        /// </summary>
        Vector3 startPos_ = Vector3.zero;
        Vector3 prevPos_ = Vector3.zero;

        /// <summary>
        /// Squared distance between the first two touches on the last multi-touch frame, used to
        /// tell pinch-in from pinch-out.
        /// </summary>
        private float touchFingerSqrt = 0.0f;
        private bool interactive_ = false;
        /// <summary>
        /// True from a press until its release is handled; the slot and UI button handlers clear it
        /// so that their press does not also produce a click or flick.
        /// </summary>
        private bool dragging_ = false;
        private bool multitouch_ = false;
        /// <summary>
        /// Finger of the last single touch; a different finger showing up alone is treated as a
        /// fresh press.
        /// </summary>
        private int fingerId = 0;
        /// <summary>
        /// Per-frame single-pointer flags rebuilt by UpdateTouchData: touchclick on the press
        /// frame, touchdown while held and touchup on the release frame.
        /// </summary>
        private bool touchdown = false;
        private bool touchup = false;
        private bool touchclick = false;
        /// <summary>
        /// Set on the first frame with exactly one touch and never cleared in this class; after
        /// that, the mouse is no longer read as a fallback.
        /// </summary>
        private bool touchenable = false;
        /// <summary>
        /// Touches kept across frames, matched by fingerId and pruned when Unity stops reporting
        /// them.
        /// </summary>
        private List<TouchData> touches = new List<TouchData>();
        private Vector3 touchpos = Vector3.zero;
        private Vector3 SlotExpandScale = new Vector3(1.2f, 1.2f, 1.2f);
        private Vector3 SlotNormalScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Skill等にスワイプするのに必要な角度
        private const float MasterSkillMinRadian = 75.0f * Mathf.Deg2Rad;
        /// <summary>
        /// Together with MasterSkillMinRadian, these split flick angles into 30° bands, measured
        /// counterclockwise from screen right with y up: 75–105 master skill, 105–135 gimmick,
        /// 135–165 monster, 165–195 daemon.
        /// </summary>
        private const float GimmickMinRadian = 105.0f * Mathf.Deg2Rad;
        private const float MonsterMinRadian = 135.0f * Mathf.Deg2Rad;
        private const float DaemonMinRadian = 165.0f * Mathf.Deg2Rad;
        private const float DaemonMaxRadian = 195.0f * Mathf.Deg2Rad;
        /// <summary>
        /// Accumulated forward camera offset from pinching, kept within ZoomMin..ZoomMax.
        /// </summary>
        float zoom = 0.0f;

        /// <summary>
        /// Assigning through the field writes the callbacks into the stored struct itself.
        /// </summary>
        public dmInputController()
        {
            padactionData.OnStart = OnPadActionBegin;
            padactionData.OnFinish = OnPadActionEnd;
            padactionData.OnFlick = OnPadActionFlick;
            padactionData.OnSwipe = OnPadActionSwipe;
            padactionData.OnSwipeMoving = OnPadActionSwipeMoving;
        }
        /// <summary>
        /// Input is accepted only when the quest state allows it and no outside caller has disabled
        /// it.
        /// </summary>
        public bool interactive
        {
            get { return interactive_ && outerinteractive_; }
            set { SetInteractive(value); }
        }
        /// <summary>
        /// Returns the previous outer value so a caller can restore it. Only a change from enabled
        /// to disabled cancels anything: the panel controller at once, and the slot gesture on a
        /// later gesture Update, which Update reaches only once input is interactive again.
        /// </summary>
        public bool SetInteractive(bool value)
        {
            bool prevenable = outerinteractive_;
            if(outerinteractive_ == true && value == false)
            {
                dmQuest.Instance.panelController.Cancel();
                padactionData.Cancel();
            }
            outerinteractive_ = value;
            return prevenable;
        }
        /// <summary>
        /// Disables input, then ends any active gesture immediately, because Update no longer
        /// reaches the gesture once input is off and its finish callback would otherwise not run.
        /// </summary>
        public void SetFinish()
        {
            SetInteractive(false);
            padactionData.SetFinish();
        }
        public void Update(dmQuest quest, dmPanelController panel)
        {
            // Only Ready and Run allow input; quest states not named here leave interactive_ as it
            // was.
            switch (quest.state)
            {
                case  dmQuest.QuestState.Ready:
                case  dmQuest.QuestState.Run:
                    interactive_ = true;
                    break;
                case  dmQuest.QuestState.Loading:
                case  dmQuest.QuestState.ReadyPause:
                case  dmQuest.QuestState.Go:
                case  dmQuest.QuestState.Pause:
                case  dmQuest.QuestState.Failuer:
                case  dmQuest.QuestState.Continue:
                case  dmQuest.QuestState.Finish:
                case  dmQuest.QuestState.Result:
                    interactive_ = false;
                    break;
            }
            if (this.interactive)
            {
                // An active slot gesture takes the whole frame; ordinary touch handling resumes
                // only once the gesture reports inactive.
                if(padactionData.Update() == false)
                {
                    UpdateTouchAction(quest, panel);
                }
            }
        }
        private void UpdateTouchAction(dmQuest quest, dmPanelController panel)
        {
            // Refreshes touches and the single-pointer flags before anything reads them.
            UpdateTouchData(quest);
            // マルチタッチチェック
            if (touches.Count > 1)
            {
                if (multitouch_ == false)
                {
                    OnMultiTouchStart();
                }
                // Two or more fingers drive pinch zoom every frame and cancel any panel selection
                // or slot gesture in progress.
                OnMultiTouch(quest);
                panel.Cancel();
                padactionData.Cancel();
                multitouch_ = true;
            }
            else
            {
                if (multitouch_ == true)
                {
                    OnMultiTouchEnd();
                }
                multitouch_ = false;
            }
            // シングルタッチもしくはマウス操作
            if (multitouch_ == false && touchclick == true)
            {
                // A press starts a drag only if none is under way, recording the start point for
                // the click test and the previous point for drag deltas.
                if (dragging_ == false)
                {
                    startPos_ = touchpos;
                    prevPos_ = startPos_;
                    dragging_ = true;
                }
            }
            // ドラッグ（ドラッグ出来るのはダンジョンのみ）
            else if (touchdown == true && dragging_ == true)
            {
                // OnDrag reads prevPos_, so it must run before prevPos_ moves to the current
                // point; a blocked drag still advances prevPos_, so the blocked movement is
                // discarded rather than applied later.
                OnDrag(quest, touchpos, touchpos - prevPos_);
                prevPos_ = touchpos;
            }
            // FLICK OR CLICK
            else if (touchup == true && dragging_ == true)
            {
                // Release: classify the whole press by its total travel from startPos_.
                dragging_ = false;
                Vector3 diff = touchpos - startPos_;
                // Example: press at (200,300) and release at (206,307) gives 85 < 100, a click;
                // release at (200,320) gives 400, a vertical flick with slide 20, which OnFlickY
                // treats as upward.
                if (diff.sqrMagnitude < SqrtClickRange)
                {
                    //CLICK
                    quest.DebugLog("Click:" + diff.ToString());
                    // While the panel controller is selecting, a tap confirms that selection
                    // instead of inspecting a character.
                    if(panel.selecting)
                    {
                        panel.Select();
                    }
                    else
                    {
                        OnClick(quest, touchpos, quest.MousePos2ChipPos());
                    }
                }
                else
                {
                    // The larger axis of movement decides the flick direction; both branches pass
                    // the vertical component.
                    if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
                    {
                        //FLICK X
                        quest.DebugLog("FlickX:" + diff.ToString());
                        OnFlickX(quest, touchpos, quest.MousePos2ChipPos(), diff.y);
                    }
                    else
                    {
                        //FLICK Y
                        quest.DebugLog("FlickY:" + diff.ToString());
                        OnFlickY(quest, touchpos, quest.MousePos2ChipPos(), diff.y);
                    }
                }
            }
        }

        // ボタンをクリック
        public void OnClickButton(dmQuest quest, GameObject button)
        {
            if (interactive)
            {
                quest.panelController.Click(button);
            }
            // Cleared even when input is off, so the release of the press that hit the button is
            // not also read as a click or flick.
            dragging_ = false;
        }
        /// <summary>
        /// Begins a slot gesture at the press point; from the next Update it takes input ahead of
        /// ordinary touch handling. Any panel selection is cancelled first and any drag is
        /// abandoned.
        /// </summary>
        public void OnDownSlotButton(dmQuest quest, Vector2 screenPos, float minflicklimit)
        {
            quest.panelController.Cancel();
            padactionData.Setup(screenPos, minflicklimit);
            dragging_ = false;
        }
        // マルチタッチ
        private void OnMultiTouch(dmQuest quest)
        {
            // Squared distance between the first two fingers, compared with last frame's value
            // stored in touchFingerSqrt.
            float x = touches[0].pos.x - touches[1].pos.x;
            float y = touches[0].pos.y - touches[1].pos.y;
            float sqrt = x * x + y * y;
            float difference = sqrt - touchFingerSqrt;
            // Dead band on the change in squared distance, not in distance: fingers moving from
            // 100 to 101 px apart change it by 201, well past 25.
            const float limit = 5.0f * 5.0f;
            // 移動していなかったら何もしない
            if (-limit <= difference && difference <= limit)
            {
            }
            // 指と指の距離が遠くなっていたら拡大（ズームイン）
            else if (sqrt > touchFingerSqrt)
            {
                // ズームイン
                OnPinchOut(quest);
            }
            // でなければ縮小（ズームアウト）
            else
            {
                // ズームアウト
                OnPinchIn(quest);
            }
            // Stored every frame, including dead-band frames; it is not reset when a pinch ends,
            // so the first frame of a new pinch compares against the last value of the previous
            // one (or 0).
            touchFingerSqrt = sqrt;
        }
        // タッチ情報を更新
        private void UpdateTouchData(dmQuest quest)
        {
            // Merges this frame's touches into the persistent list, marking each matched or new
            // entry as found.
            for (int n = 0; n < Input.touches.Length; ++n)
            {
                var touch = Input.touches[n];
                UpdateTouch(touch);
            }
            // Walks backwards so RemoveAt does not shift unvisited entries; entries not found this
            // frame are dropped, and the survivors' flags are reset for the next frame.
            for (int n = touches.Count - 1; n >= 0; --n)
            {
                if (touches[n].found)
                {
                    touches[n].found = false;
                }
                else
                {
                    touches.RemoveAt(n);
                }
            }

            touchclick = false;
            touchdown = false;
            touchup = false;
            // Single-pointer flags come from touch only when exactly one finger is down; with none
            // or several, all three stay false unless the mouse fallback below applies.
            if (touches.Count == 1)
            {
                // A different finger alone (for example, after lifting one of two fingers) counts
                // as a new press and restarts any drag, unless it is already ending.
                if (touches[0].fingerId != fingerId)
                {
                    if (touches[0].phase != TouchPhase.Canceled && touches[0].phase != TouchPhase.Ended)
                    {
                        touchclick = true;
                        touchdown = true;
                        dragging_ = false;
                    }
                }
                else if (touches[0].phase == TouchPhase.Began)
                {
                    touchclick = true;
                    touchdown = true;
                }
                else if(touches[0].phase != TouchPhase.Canceled && touches[0].phase != TouchPhase.Ended)
                {
                    touchdown = true;
                }
                else
                {
                    // Ended or Canceled is seen on the frame before the entry disappears, and that
                    // is when touchup is raised.
                    touchup = true;
                }
                fingerId = touches[0].fingerId;
                touchpos = touches[0].pos;
                touchenable = true;
            }
            if (touchenable == false)
            {
                // Mouse fallback until the first single touch: the down, held and up states of
                // button 0 map onto the same three flags.
                touchclick = Input.GetMouseButtonDown(0);
                touchdown = Input.GetMouseButton(0);
                touchup = Input.GetMouseButtonUp(0);
                touchpos = Input.mousePosition;
            }
        }
        // タッチ情報を更新
        private void UpdateTouch(Touch touch)
        {
            // Linear search by fingerId; the list holds one entry per finger currently reported.
            for (int n = 0; n < touches.Count; ++n)
            {
                if (touch.fingerId == touches[n].fingerId)
                {
                    touches[n].phase = touch.phase;
                    touches[n].pos = touch.position;
                    touches[n].delta = touch.deltaPosition;
                    touches[n].found = true;
                    return;
                }
            }
            touches.Add(new TouchData(touch));
        }
        // クリック
        private void OnClick(dmQuest quest, Vector3 pos, dmChipPos chippos)
        {
            // Inspecting characters needs input enabled and the quest setting to allow the dialog.
            if (interactive == false)
            {
                return;
            }
            if (quest.setting.canDisplayCharaDialog == false)
            {
                return;
            }
            // キャラ詳細を見る
            dmQuestChara chara = quest.floor.charamap(chippos);
            // Follows the chain of characters at this chip until it finds one that allows the
            // detail view; if none does, no dialog opens.
            while (chara != null)
            {
                if (chara.isDisplayDatail == true)
                {
                    break;
                }
                chara = chara.nextchara(chippos);
            }
            if (chara != null)
            {
                // Creates the dialog from the prefab at the dialog's fixed creation position, then
                // hands it the character and chip.
                GameObject obj = GameObject.Instantiate(quest.CharaDetailDialogPrefab, dmCharaDetailDialog.CREATE_POSITION, Quaternion.identity);
                dmCharaDetailDialog dialog = obj.GetComponent<dmCharaDetailDialog>();
                dialog.Setup(chara, chippos);
                // The tutorial is optional; when present, it is told which character was viewed.
                if (quest.tutorial != null)
                {
                    quest.tutorial.OnViewCharaDetail(chara);
                }
            }
        }
        // ドラッグ（ダンジョンの移動）
        private void OnDrag(dmQuest quest, Vector3 pos, Vector3 delta)
        {
            // カメラの移動範囲制限
            var left = quest.ScreenPos2ChipPos(Vector3.zero);
            // The chip positions under the screen's bottom-left and bottom-right corners bound the
            // pan: past the floor's left edge, dragging right is refused, and past its right edge
            // (size.x), dragging left is refused; movement back toward the floor is still allowed.
            var right = quest.ScreenPos2ChipPos(new Vector3(Screen.width, 0, 0));
            if (left.x < 0 && delta.x > 0) {
                // ここ以上左には行けない
                return ;
            }
            if(right.x > quest.floor.spec.size.x && delta.x < 0)
			{
				// ここ以上右には行けない
				return ;
			}

            // Projects both screen points onto the ground so the camera moves by world distance,
            // opposite to the finger's ground movement; only x changes. Example: ground x 5 last
            // frame and 7 now, so the camera x drops by 2.
            Vector3 prev = quest.ScreenPos2Ground(prevPos_);
			Vector3 curr = quest.ScreenPos2Ground(pos);
            Vector3 diff = curr - prev;
			Vector3 camera_pos = quest.gameCamera.transform.position;
			camera_pos.x -= diff.x;
			quest.gameCamera.transform.position = camera_pos;
        }
        // フリック
        private void OnFlickX(dmQuest quest, Vector3 pos, dmChipPos chippos, float slide)
        {
        }
        // フリック
        private void OnFlickY(dmQuest quest, Vector3 pos, dmChipPos chippos, float slide)
        {
            // ダンジョンを上下スライド（階数をずらす）
            if (slide > 0)
            {
                // 上にスワイプ
                quest.FloorMoveToDown();
            }
            else
            {
                // 下にスワイプ
			    quest.FloorMoveToUp();
            }
        }
        /// <summary>
        /// Gesture start: sets the slot menu animator to state 1, calls
        /// SetSpriteStudioEffect(false) and notifies the quest that the slot opened.
        /// </summary>
        void OnPadActionBegin()
        {
            dmQuest.Instance.DebugLog("PadAction Start");
            dmQuest.Instance.slotMenuAnimator.SetInteger("state", 1);
            dmQuest.Instance.SetSpriteStudioEffect(false);
            dmQuest.Instance.OnSlotOpen();
        }
        /// <summary>
        /// Runs for every way a gesture ends, including cancel, and undoes OnPadActionBegin: menu
        /// state 0, effect back on, swipe highlight cleared.
        /// </summary>
        void OnPadActionEnd(PadActionMode mode)
        {
            dmQuest.Instance.DebugLog("PadAction End:" + mode.ToString() + "/" + padactionData.GetCount.ToString());
            dmQuest.Instance.slotMenuAnimator.SetInteger("state", 0);
            dmQuest.Instance.SetSpriteStudioEffect(true);
            SetSwipeAnimation(SwipeType.None);
        }
        void OnPadActionFlick(Vector3 pos, Vector3 delta)
        {
            // Atan2 returns (-π, π]; the loops fold it into [0, 2π) so the bands can be compared
            // directly. Example: delta (-10, 10) gives 135°, the monster band; (0, 10) gives 90°,
            // master skill; a flick straight down (270°) matches no band.
            var angle = Mathf.Atan2(delta.y, delta.x);
            while (angle > Mathf.PI * 2.0f)
            {
                angle -= Mathf.PI * 2.0f;
            }
            while (angle < 0)
            {
                angle += Mathf.PI * 2.0f;
            }
            var quest = dmQuest.Instance;
            if (angle >= MasterSkillMinRadian && angle < GimmickMinRadian)
            {
                // Each band acts only if the quest setting allows switching to that summon type;
                // otherwise the flick does nothing.
                if (quest.setting.canClickChangeToMasterSkill)
                {
                    quest.SetSummonPanel(dmQuest.SummonType.Master);
                }
            }
            else if (angle >= GimmickMinRadian && angle < MonsterMinRadian)
            {
                if (quest.setting.canClickChangeToGimmick)
                {
                    quest.SetSummonPanel(dmQuest.SummonType.Gimmick);
                }
            }
            else if (angle >= MonsterMinRadian && angle < DaemonMinRadian)
            {
                if (quest.setting.canClickChangeToMonster)
                {
                    quest.SetSummonPanel(dmQuest.SummonType.Monster);
                }
            }
            else if (angle >= MonsterMinRadian && angle <= DaemonMaxRadian)
            {
                // Reached only for angles from 165° to 195° inclusive, since the earlier branches
                // take everything below 165°.
                if (quest.setting.canClickChangeToDaemon)
                {
                    quest.SetSummonPanel(dmQuest.SummonType.Daemon);
                }
            }
            // それ以外は何もしない
            dmQuest.Instance.DebugLog("Flick End:" + angle.ToString());
        }

        /// <summary>
        /// Swipe end: the target is the tagged slot object under the release point, not the
        /// direction; a missing object or another tag does nothing.
        /// </summary>
        void OnPadActionSwipe(Vector3 pos, Vector3 delta)
        {
            dmQuest.Instance.DebugLog("Swipe End:" + pos.ToString());
            var obj = dmQuest.Instance.FindUiObject(pos);
            if (obj != null)
            {
                var quest = dmQuest.Instance;
                switch (obj.tag)
                {
                    case "quest_slot_daemon":
                        if (quest.setting.canClickChangeToDaemon)
                        {
                            quest.SetSummonPanel(dmQuest.SummonType.Daemon);
                        }
                        break;
                    case "quest_slot_monster":
                        if (quest.setting.canClickChangeToMonster)
                        {
                            quest.SetSummonPanel(dmQuest.SummonType.Monster);
                        }
                        break;
                    case "quest_slot_gimmick":
                        if (quest.setting.canClickChangeToGimmick)
                        {
                            quest.SetSummonPanel(dmQuest.SummonType.Gimmick);
                        }
                        break;
                    case "quest_slot_masterskill":
                        if (quest.setting.canClickChangeToMasterSkill)
                        {
                            quest.SetSummonPanel(dmQuest.SummonType.Master);
                        }
                        break;
                }
            }
            // それ以外は何もしない
        }
        /// <summary>
        /// Highlights at most one slot: its arrow shows, it grows to 1.2 scale and moves to sibling
        /// index 3 so it draws after lower-indexed siblings; every other slot gets normal scale and
        /// a hidden arrow.
        /// </summary>
        void SetSwipeAnimation(SwipeType swipe)
        {
            var quest = dmQuest.Instance;

            quest.daemonPanel.arrow.gameObject.SetActive(swipe == SwipeType.Daemon);
            quest.monsterPanel.arrow.gameObject.SetActive(swipe == SwipeType.Monster);
            quest.gimmickPanel.arrow.gameObject.SetActive(swipe == SwipeType.Gimmick);
            quest.masterPanel.arrow.gameObject.SetActive(swipe == SwipeType.Master);

            quest.daemonPanel.slot.transform.localScale = (swipe == SwipeType.Daemon)? SlotExpandScale : SlotNormalScale;
            quest.monsterPanel.slot.transform.localScale = (swipe == SwipeType.Monster) ? SlotExpandScale : SlotNormalScale;
            quest.gimmickPanel.slot.transform.localScale = (swipe == SwipeType.Gimmick) ? SlotExpandScale : SlotNormalScale;
            quest.masterPanel.slot.transform.localScale = (swipe == SwipeType.Master) ? SlotExpandScale : SlotNormalScale;

            switch (swipe)
            {
                case SwipeType.Daemon:
                    quest.daemonPanel.slot.transform.SetSiblingIndex(3);
                    break;
                case SwipeType.Monster:
                    quest.monsterPanel.slot.transform.SetSiblingIndex(3);
                    break;
                case SwipeType.Gimmick:
                    quest.gimmickPanel.slot.transform.SetSiblingIndex(3);
                    break;
                case SwipeType.Master:
                    quest.masterPanel.slot.transform.SetSiblingIndex(3);
                    break;
            }

            // The swipe animator object is shown for any highlighted slot and hidden for None.
            quest.slotSwipeAnimator.gameObject.SetActive(swipe != SwipeType.None);
        }
        /// <summary>
        /// Called on the frame a gesture turns into a swipe and on each held frame after; it keeps
        /// the highlight on the allowed slot under the pointer and clears it anywhere else.
        /// </summary>
        void OnPadActionSwipeMoving(Vector3 pos)
        {
            var obj = dmQuest.Instance.FindUiObject(pos);
            if (obj != null)
            {
                var quest = dmQuest.Instance;
                switch (obj.tag)
                {
                    case "quest_slot_daemon":
                        if (quest.setting.canClickChangeToDaemon)
                        {
                            SetSwipeAnimation(SwipeType.Daemon);
                        }
                        else
                        {
                            SetSwipeAnimation(SwipeType.None);
                        }
                        break;
                    case "quest_slot_monster":
                        if (quest.setting.canClickChangeToMonster)
                        {
                            SetSwipeAnimation(SwipeType.Monster);
                        }
                        else
                        {
                            SetSwipeAnimation(SwipeType.None);
                        }
                        break;
                    case "quest_slot_gimmick":
                        if (quest.setting.canClickChangeToGimmick)
                        {
                            SetSwipeAnimation(SwipeType.Gimmick);
                        }
                        else
                        {
                            SetSwipeAnimation(SwipeType.None);
                        }
                        break;
                    case "quest_slot_masterskill":
                        if (quest.setting.canClickChangeToMasterSkill)
                        {
                            SetSwipeAnimation(SwipeType.Master);
                        }
                        else
                        {
                            SetSwipeAnimation(SwipeType.None);
                        }
                        break;
                    default:
                        SetSwipeAnimation(SwipeType.None);
                        break;
                }
            }
            else
            {
                SetSwipeAnimation(SwipeType.None);
            }
        }
        private void OnMultiTouchStart()
        {
        }
        private void OnMultiTouchEnd()
        {
        }
		/// <summary>
		/// Moves the camera backward along its own forward axis, at most back to the starting
		/// offset. Example: zoom 0.1 and deltaTime 0.016 give a step of -0.144, which would go
		/// below 0, so the step shrinks to -0.1 and zoom becomes 0.
		/// </summary>
		private void OnPinchIn(dmQuest quest)
		{
            Vector3 dir = Vector3.zero;
            dir.z = 1f;
            // Rotating +z by the camera's rotation gives its forward direction in world space.
            dir = quest.gameCamera.transform.rotation * dir;

            float delta = Time.deltaTime * ZoomSpeed * -1.0f;

            if (delta + zoom < ZoomMin)
            {
                delta = (0.0f - zoom);
                zoom = 0.0f;
            }
            else
            {
                zoom += delta;
            }
            quest.gameCamera.transform.Translate(dir * delta, Space.World);
            Debug.Log("ZOOM:" + zoom.ToString());
        }
        /// <summary>
        /// Mirror of OnPinchIn moving forward, capped at ZoomMax: zoom 3.2 with a step of 0.144
        /// would reach 3.344, so the step is cut to 0.1 and zoom is set to 3.3.
        /// </summary>
        private void OnPinchOut(dmQuest quest)
		{
            Vector3 dir = Vector3.zero;
            dir.z = 1f;
            dir = quest.gameCamera.transform.rotation * dir;

            float delta = Time.deltaTime * ZoomSpeed;

            if (delta + zoom > ZoomMax)
            {
                delta = (ZoomMax - zoom);
                zoom = ZoomMax;
            }
            else
            {
                zoom += delta;
            }
            quest.gameCamera.transform.Translate(dir * delta, Space.World);
            Debug.Log("ZOOM:" + zoom.ToString());
        }
        /// <summary>
        /// A class rather than a struct, so writes through touches[n] in UpdateTouch change the
        /// stored entry.
        /// </summary>
        private class TouchData
        {
            public int fingerId;
            public TouchPhase phase;
            public Vector2 pos;
            public Vector2 delta;
            public bool found;
            /// <summary>
            /// Both constructors set found, so a touch added this frame survives the pruning pass
            /// that follows.
            /// </summary>
            public TouchData(int fingerId, TouchPhase phase, Vector2 pos, Vector2 delta)
            {
                this.fingerId = fingerId;
                this.phase = phase;
                this.pos = pos;
                this.delta = delta;
                found = true;
            }
            public TouchData(Touch touch)
            {
                this.fingerId = touch.fingerId;
                this.phase = touch.phase;
                this.pos = touch.position;
                this.delta = touch.deltaPosition;
                found = true;
            }
        }
    }
}
