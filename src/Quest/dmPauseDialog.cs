/*
 * Pause menu for a quest: it shows the title, chapter, success and failure conditions, recommended
 * level, rotating prohibition notes, enemy division icons and up to three challenges, plus a
 * battle speed slider saved to PlayerPrefs. Start fills everything from dmQuest.Instance and puts
 * the quest into a non-interactive state with its effects off. Buttons either close directly or
 * open a confirm dialog, and every exit path goes through SetClosed, which restores the quest's
 * interactivity and effects and sets closed. The owner polls closed, selectGo and selectRetire to
 * decide what happens next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmPauseDialog : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI chapterText;
        public Button closeButton;
        public Button readyButton;
        public Button giveupButton1;
        public Button giveupButton2;

        public TextMeshProUGUI successExlainText;
        public TextMeshProUGUI failureExplainText;
        public TextMeshProUGUI recommandedLevelText;
        public TextMeshProUGUI prohibitText;

        public RectTransform EnemyTypeContents;
        public Image EnemyTypeImage;

        public TextMeshProUGUI challengeText1;
        public TextMeshProUGUI challengeText2;
        public TextMeshProUGUI challengeText3;

        public Image completeImage1;
        public Image completeImage2;
        public Image completeImage3;
        public Sprite completeSprite;
        public Sprite notcompleteSprite;

        public Slider battleSpeedSlider;
        public Image battleSpeedImage;
        public List<Sprite> battleSpeedSprites = new List<Sprite>();

        /// <summary>
        /// Result flags read by the owner; closed is set on every exit path, and at most one of
        /// selectGo or selectRetire is set along with it.
        /// </summary>
        public bool selectGo;
        public bool selectRetire;
        public bool closed;


        void Start()
        {
            selectGo = false;
            selectRetire = false;
            closed = false;
            // A missing preference defaults to 1.0, which maps to slider step 2.
            int num = BattleSpeedToNumber(PlayerPrefs.GetFloat("battleSpeed", 1.0f));
            battleSpeedSlider.value = num;
            // battleSpeedSprites is indexed by step minus one, so it needs an entry for each of
            // the seven steps.
            battleSpeedImage.sprite = battleSpeedSprites[num - 1];

            dmQuest quest = dmQuest.Instance;

            // With no active quest only the speed slider is set up and no quest state is changed.
            if (quest != null)
            {
                titleText.text = quest.spec.nameWithDegree(quest.degree);
                chapterText.text = quest.spec.caption;
                successExlainText.text = quest.degree.successExplain;
                failureExplainText.text = quest.degree.failureExplain;
                recommandedLevelText.text = quest.degree.recommandLevel.ToString();

                // 禁止関連は別途コルーチンで表示
                if (quest.spec.hasNotes(quest.degree))
                {
                    // When the degree has notes, the rotating routine takes over prohibitText;
                    // otherwise the text is blanked.
                    StartCoroutine(ChangeProhibitRoutine(quest.spec, quest.degree));
                }
                else
                {
                    prohibitText.text = string.Empty;
                }


                // Removes icons left from an earlier opening, stopping before index 0 so the first
                // child stays in place.
                for (int i = EnemyTypeContents.childCount - 1; i > 0; i--)
                {
                    Destroy(EnemyTypeContents.GetChild(i).gameObject);
                }

                if (quest.degree.enemyDivisionList == null || quest.degree.enemyDivisionList.Count == 0)
                {
                    EnemyTypeImage.gameObject.SetActive(false);
                }
                else
                {
                    EnemyTypeImage.gameObject.SetActive(true);
                    // The first division uses EnemyTypeImage itself and each further division
                    // clones it into EnemyTypeContents, so three divisions give the original plus
                    // two copies.
                    EnemyTypeImage.sprite = dmDivisionData.GetIconSprite(quest.degree.enemyDivisionList[0]);

                    for (int i = 1; i < quest.degree.enemyDivisionList.Count; i++)
                    {
                        var item = Instantiate(EnemyTypeImage, EnemyTypeContents);
                        item.sprite = dmDivisionData.GetIconSprite(quest.degree.enemyDivisionList[i]);
                    }
                }

                // Each of the three fixed slots shows a challenge only if the list reaches that
                // index; a missing slot has both its text and its mark hidden.
                if (quest.degree.challenges.Count >= 1)
                {
                    challengeText1.text = quest.degree.challenges[0].formattedExplain;
                    completeImage1.sprite = quest.degree.challenges[0].clearFlag ? completeSprite : notcompleteSprite;
                }
                else
                {
                    challengeText1.gameObject.SetActive(false);
                    completeImage1.gameObject.SetActive(false);
                }

                if (quest.degree.challenges.Count >= 2)
                {
                    challengeText2.text = quest.degree.challenges[1].formattedExplain;
                    completeImage2.sprite = quest.degree.challenges[1].clearFlag ? completeSprite : notcompleteSprite;
                }
                else
                {
                    challengeText2.gameObject.SetActive(false);
                    completeImage2.gameObject.SetActive(false);
                }

                if (quest.degree.challenges.Count >= 3)
                {
                    challengeText3.text = quest.degree.challenges[2].formattedExplain;
                    completeImage3.sprite = quest.degree.challenges[2].clearFlag ? completeSprite : notcompleteSprite;
                }
                else
                {
                    challengeText3.gameObject.SetActive(false);
                    completeImage3.gameObject.SetActive(false);
                }

                // In the preparation states the ready button and the second give-up button are
                // shown; in any other state only the first give-up button is shown.
                if (quest.state == dmQuest.QuestState.Ready || quest.state == dmQuest.QuestState.ReadyPause)
                {
                    readyButton.gameObject.SetActive(true);
                    giveupButton1.gameObject.SetActive(false);
                    giveupButton2.gameObject.SetActive(true);
                }
                else
                {
                    readyButton.gameObject.SetActive(false);
                    giveupButton1.gameObject.SetActive(true);
                    giveupButton2.gameObject.SetActive(false);
                }


                // The quest stays frozen while the menu is open; SetClosed undoes both calls.
                quest.SetInteractive(false);
                quest.SetSpriteStudioEffect(false);
            }
        }

        //---------------------------------------------------------------
        //
        // 禁止事項のコルーチン
        //
        //---------------------------------------------------------------
        private IEnumerator ChangeProhibitRoutine(dmQuestData spec, dmQuestData.dmDegreeData degree)
        {
            // Cycles forever, showing each note, then the no-continue notice if the quest cannot
            // be continued, then each prohibit, two seconds apiece; it stops only when the
            // coroutine is stopped or the dialog object is destroyed.
            while (true)
            {
                // メモ
                if (degree.notes != null)
                {
                    foreach (var note in degree.notes)
                    {
                        prohibitText.text = "！" + note + "！";
                        yield return new WaitForSeconds(2f);
                    }
                }

                // コンティニュー不可
                if (spec.canContinue == false)
                {
                    prohibitText.text = "！コンティニュー不可！";
                    yield return new WaitForSeconds(2f);
                }

                // 禁止項目
                if (degree.prohibits != null)
                {
                    foreach (var prohibit in degree.prohibits)
                    {
                        prohibitText.text = dmQuestData.ProhibitToString(prohibit);
                        yield return new WaitForSeconds(2f);
                    }
                }
            }
        }

        //---------------------------------------------------------------
        //
        // すべてのボタンの切り替え
        //
        //---------------------------------------------------------------
        private void SetInteractive(bool value)
        {
            // Blocks this dialog's own controls while a confirm dialog is open, so a second choice
            // cannot be made underneath it.
            readyButton.interactable = value;
            giveupButton1.interactable = value;
            giveupButton2.interactable = value;
            battleSpeedSlider.interactable = value;
            closeButton.interactable = value;
        }

        //---------------------------------------------------------------
        //
        // 降伏
        //
        //---------------------------------------------------------------
        public void OnClickRetire()
        {
            string message;
            // In ReadyPause the message tells the player stamina will be returned; in any other
            // state it warns that all rewards gained during the quest will be lost.
            if (dmQuest.Instance != null && dmQuest.Instance.state == dmQuest.QuestState.ReadyPause)
            {
                message = "今ならスタミナは元に戻ります。\n本当に降伏しますか？";
            }
            else
            {
                message = "降伏するとクエスト中に獲得した\n報酬はすべて失われます。\n本当に降伏しますか？";
            }
            var yes = "降伏する…";
            var no = "戻る";

            SetInteractive(false);
            var confirm = dmConfirmDialog.Create(message, yes, no);
            confirm.SetAutoClose();
            confirm.SetCallFinished((confirmDialog) =>
            {
                // A positive result retires and closes the menu; a negative one re-enables the
                // controls.
                if (confirmDialog.result)
                {
                    SetRetired();
                }
                else
                {
                    SetInteractive(true);
                }
            });
        }

        //---------------------------------------------------------------
        //
        // クエスト開始
        //
        //---------------------------------------------------------------
        public void OnClickReadyGo()
        {
            var message = "クエスト準備を終了して、\n今すぐ敵を迎え撃ちますか？";
            // The stay label goes in the yes slot and the proceed label in the no slot, so a false
            // result from the confirm dialog means proceed.
            var yes = "戻る";
            var no = "迎え撃つ";

            SetInteractive(false);

            var confirm = dmConfirmDialog.Create(message, yes, no);
            confirm.SetAutoClose();
            confirm.SetCallFinished((confirmDialog) =>
            {
                // A false result starts the quest; a true result returns to the menu with its
                // controls re-enabled.
                if (!confirmDialog.result)
                {
                    SetGo();
                }
                else
                {
                    SetInteractive(true);
                }
            });
        }

        //---------------------------------------------------------------
        //
        // クローズ
        //
        //---------------------------------------------------------------
        public void OnClickClose()
        {
            // Closing this way sets only closed, leaving selectGo and selectRetire false as Start
            // set them.
            SetClosed();
        }

        //---------------------------------------------------------------
        //
        // バトルスピードのスライダー変化
        //
        //---------------------------------------------------------------
        public void OnChangeSlider()
        {
            // int型のnumを1~7、floatを0.8~3で
            int num = (int)battleSpeedSlider.value;
            // The cast truncates any fraction, so a slider value of 4.7 would become step 4 and be
            // saved as 1.5.
            dmDebug.Log("value:" + battleSpeedSlider.value + ", num:" + num + ", speed:" + NumberToBattleSpeed(num));
            // The speed is saved and flushed at once, so it persists even if the menu is then left
            // by retiring.
            PlayerPrefs.SetFloat("battleSpeed", NumberToBattleSpeed(num));
            PlayerPrefs.Save();

            battleSpeedImage.sprite = battleSpeedSprites[num - 1];

        }

        //---------------------------------------------------------------
        //
        // 降伏
        //
        //---------------------------------------------------------------
        private void SetRetired()
        {
            // The flag is set before SetClosed, so when the owner sees closed it also sees the
            // choice.
            selectRetire = true;
            SetClosed();
        }

        //---------------------------------------------------------------
        //
        // クエスト再開
        //
        //---------------------------------------------------------------
        private void SetGo()
        {
            selectGo = true;
            SetClosed();
        }

        //---------------------------------------------------------------
        //
        // 終わる
        //
        //---------------------------------------------------------------
        private void SetClosed()
        {
            // Without a quest only closed is set.
            dmQuest quest = dmQuest.Instance;

            if (quest != null)
            {
                quest.SetInteractive(true);
                quest.SetSpriteStudioEffect(true);
            }
            closed = true;
        }


        /// <summary>
        /// Maps a stored speed to slider steps 1 to 7 using thresholds between neighbouring preset
        /// speeds, so values slightly off a preset still land on it: 1.2 gives 3, 1.45 gives 4, and
        /// anything below 0.9 gives 1.
        /// </summary>
        public static int BattleSpeedToNumber(float battleSpeed)
        {
            if (battleSpeed >= 2.9f) return 7;
            if (battleSpeed >= 2.4f) return 6;
            if (battleSpeed >= 1.9f) return 5;
            if (battleSpeed >= 1.4f) return 4;
            if (battleSpeed >= 1.1f) return 3;
            if (battleSpeed >= 0.9f) return 2;
            else return 1;
        }

        /// <summary>
        /// Inverse of BattleSpeedToNumber for steps 1 to 7, so each preset round-trips, for example
        /// step 5 gives 2.0, which maps back to 5; any other number falls back to 1.0, the same as
        /// a missing preference.
        /// </summary>
        public static float NumberToBattleSpeed(int num)
        {
            switch (num)
            {
                case 1: return 0.8f;
                case 2: return 1.0f;
                case 3: return 1.2f;
                case 4: return 1.5f;
                case 5: return 2.0f;
                case 6: return 2.5f;
                case 7: return 3.0f;
                default: return 1.0f;
            }
        }
    }
}
