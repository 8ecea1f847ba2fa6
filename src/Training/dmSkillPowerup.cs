/*
 * Drives the skill power-up screen for one character. It reads the dmSkillPowerupSetting handed
 * over by the scene controller and picks which skill to show first. For that skill it fills in the
 * title, skill box, required maso and required items, and it enables the commit button only when
 * the character can be powered up with the player's current items and maso. SetActiveSkill and
 * SetPassiveSkill both redraw the panel and then record the selection in isActiveSkill and
 * passiveSkillIndex, which the switch and commit handlers read back. Committing passes that
 * selection on to the animation scene, while the character button and the back button leave for
 * other scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Training
{
    public class dmSkillPowerup : MonoBehaviour
    {
        public Image CharaImage;
        public Button EmptyCharaImage;
        /// <summary>
        /// Fixed pool of item slots that is reused each time the shown skill changes;
        /// SetRequireItems fills them in order and hides any slot past the number of required
        /// items.
        /// </summary>
        public List<dmMatenCharaFeed> RequireItems;
        public TextMeshProUGUI SkillTitleText;
        public dmMatenChara.SkillBox SkillBox;
        public GameObject SkillBgBox;
        public TextMeshProUGUI TotalMasoText;
        public TextMeshProUGUI RequireMasoText;
        public Animator SwitchAnimator;
        public Button SwitchButton;
        public Sprite SwitchNgSprite;
        public Button CommitButton;
        public Sprite CommitOkSprite;
        public Sprite CommitNgSprite;
        public Button BackButton;
        public GameObject Loading;

        /// <summary>
        /// Passed to each required-item slot's Setup call.
        /// </summary>
        public dmItemFrameResource frameResource;

        /// <summary>
        /// Which kind of skill is selected; this value is also carried in the setting objects
        /// passed between the power-up, animation and result scenes.
        /// </summary>
        public enum Target
        {
            ActiveSkill = 0,
            PassiveSkill = 1,
        }

        // ボタン入力判定用
        private Image CommitImage;
        // 何キャラのスキルパワーアップを行うか
        private dmCharacter chara;
        // アクティブスキルワーアップするか
        private bool isActiveSkill;
        // パッシブ切り替え可能かどうか
        private bool canActiveSKill;
        // 何番目のパッシブスキルを選択しているか
        private int passiveSkillIndex;

        /// <summary>
        /// The commit button's Image is cached before Initialize runs, because SetActiveSkill and
        /// SetPassiveSkill write its sprite through CommitImage.
        /// </summary>
        private void Start()
        {
            CharaImage.GetComponent<Button>().onClick.AddListener(OnClickChara);
            EmptyCharaImage.onClick.AddListener(OnClickChara);
            SwitchButton.onClick.AddListener(OnClickSwitchSkill);
            CommitButton.onClick.AddListener(OnClickCommit);
            BackButton.onClick.AddListener(OnClickBack);

            CommitImage = CommitButton.GetComponent<Image>();

            // The cast expects the scene controller's current setting to be a
            // dmSkillPowerupSetting; Initialize reads its chara, target and index.
            var setting = dmSceneController.Instance.sceneSettting as dmSkillPowerupSetting;

            // 初期オブジェクト設定
            Initialize(setting);
        }

        /// <summary>
        /// Chooses the first skill to show in this order: the requested active skill, the requested
        /// passive skill if its index is below passiveSkillCount, any active skill, then passive
        /// skill 0. For example, target PassiveSkill with index 3 on a character with an active
        /// skill and two passive skills falls through to the active skill. With no skills at all it
        /// loads the organization top scene and returns before the rest of the UI is set up.
        /// </summary>
        private void Initialize(dmSkillPowerupSetting setting)
        {
            chara = setting.chara;

            // アクティブスキルが設定されていたらアクティブスキルから
            // そうでなければパッシブスキルが設定されていたらパッシブスキルから表示
            if (chara.activeSkill != null && setting.target == Target.ActiveSkill)
            {
                canActiveSKill = true;
                SetActiveSkill(false);
            }
            else if (setting.index < chara.passiveSkillCount && setting.target == Target.PassiveSkill)
            {
                // Cycling into the active skill is allowed only when the character has one;
                // OnClickSwitchSkill reads this flag.
                canActiveSKill = chara.activeSkill != null;
                SetPassiveSkill(setting.index, false);
            }
            else if (chara.activeSkill != null)
            {
                canActiveSKill = true;
                SetActiveSkill(false);
            }
            else if (chara.passiveSkillCount > 0)
            {
                canActiveSKill = false;
                SetPassiveSkill(0, false);
            }
            else // アクティブスキルもパッシブスキルも設定されていなかったら組織トップへ戻る
            {
                dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
                return;
            }

            // The active skill counts as one, plus every passive skill. With fewer than two skills
            // there is nothing to switch to, so the switch button is greyed out and disabled; one
            // active skill and no passive skills gives 1.
            int skillCount = chara.activeSkill == null ? 0 : 1;
            skillCount += chara.passiveSkillCount;
            if (skillCount < 2)
            {
                SkillBgBox.SetActive(false);
                SwitchButton.GetComponent<Image>().sprite = SwitchNgSprite;
                SwitchButton.interactable = false;
            }

            // Shows the player's current maso total; SetActiveSkill or SetPassiveSkill has already
            // coloured it against the next-level cost.
            TotalMasoText.text = dmPlayer.Instance.point.maso.ToString();

            // The loading indicator stays visible until the card image coroutine finishes.
            Loading.SetActive(true);
            StartCoroutine(LoadCharaImage());
        }

        private IEnumerator LoadCharaImage()
        {
            yield return dmBundleManager.Get().LoadImage("chara/", chara.card_bundle_path, chara.card_asset_path, CharaImage);
            Loading.SetActive(false);
        }

        /// <summary>
        /// With anim false the animator jumps straight to the resting state for the active side,
        /// which is used on first display; with anim true it plays the Rotate transition used when
        /// switching.
        /// </summary>
        private void SetActiveSkill(bool anim = true)
        {
            if (anim)
            {
                SwitchAnimator.SetTrigger("Rotate");
            }
            else
            {
                SwitchAnimator.Play("active_normal");
            }

            SkillTitleText.text = "アクティブスキル強化";
            SkillBox.Set(chara.activeSkill, true);

            // Skills at level 10 or above show no cost and no items. Below that, the cost is the
            // entry for the next level in the maso table for the base element's rarity, falling
            // back to the character's own element rarity when no base element is found; at level
            // 4, for example, entry 5 is read.
            if (chara.activeSkill.level < 10)
            {
                // 次のレベルに必要なマゾ
                dmElementData baseElement = dmElementDataSet.Get().Find(chara.baseElementNo);
                dmMasoTableData.MasoTable skillData = dmParams.CharaSkillTable().rarity(baseElement == null ? chara.elem.rarity : baseElement.rarity);
                int requireMaso = skillData[chara.activeSkill.level + 1];
                RequireMasoText.text = requireMaso.ToString();
                if (requireMaso > dmPlayer.Instance.point.maso)
                {
                    // Red tint shown when the player holds less maso than the next level costs.
                    TotalMasoText.color = new Color(1.0f, 0.34117648f, 0.34117648f);
                }
                else
                {
                    TotalMasoText.color = Color.white;
                }

                // 次のレベルに必要なアイテム
                SetRequireItems(dmCharaSkillLevelupDataSet.ActiveSkill(chara.baseElementNo), chara.activeSkill.level + 1);
            }
            else
            {
                RequireMasoText.text = string.Empty;
                TotalMasoText.color = Color.white;
                ResetRequireItems();
            }

            // スキルパワーアップ可能かどうか
            bool canPowerup = chara.CanActiveSkillPowerup(dmPlayer.Instance.items, dmPlayer.Instance.point.maso);
            // The commit button's state comes from the character's own check against items and
            // maso, not from the cost shown above.
            CommitImage.sprite = canPowerup ? CommitOkSprite : CommitNgSprite;
            CommitButton.interactable = canPowerup;

            // データを切り替え
            isActiveSkill = true;
            passiveSkillIndex = 0;
        }

        /// <summary>
        /// Same flow as SetActiveSkill, but for the passive skill at idx and using the passive
        /// level-up item table; the callers keep idx below passiveSkillCount before calling.
        /// </summary>
        private void SetPassiveSkill(int idx, bool anim = true)
        {
            if (anim)
            {
                SwitchAnimator.SetTrigger("Rotate");
            }
            else
            {
                SwitchAnimator.Play("passive_normal");
            }

            SkillTitleText.text = "パッシブスキル強化";
            SkillBox.Set(chara.passiveSkill(idx), true);

            // Same level-10 cap and rarity-based cost lookup as the active branch, keyed by this
            // passive skill's level.
            if (chara.passiveSkill(idx).level < 10)
            {
                // 次のレベルに必要なマゾ
                dmElementData baseElement = dmElementDataSet.Get().Find(chara.baseElementNo);
                dmMasoTableData.MasoTable skillData = dmParams.CharaSkillTable().rarity(baseElement == null ? chara.elem.rarity : baseElement.rarity);
                int requireMaso = skillData[chara.passiveSkill(idx).level + 1];
                RequireMasoText.text = requireMaso.ToString();
                if (requireMaso > dmPlayer.Instance.point.maso)
                {
                    TotalMasoText.color = new Color(1.0f, 0.34117648f, 0.34117648f);
                }
                else
                {
                    TotalMasoText.color = Color.white;
                }

                // 次のレベルに必要なアイテム
                SetRequireItems(dmCharaSkillLevelupDataSet.PassiveSkill(chara.baseElementNo), chara.passiveSkill(idx).level + 1);
            }
            else
            {
                RequireMasoText.text = string.Empty;
                TotalMasoText.color = Color.white;
                ResetRequireItems();
            }

            // スキルパワーアップ可能かどうか
            bool canPowerup = chara.CanPassiveSkillPowerup(idx, dmPlayer.Instance.items, dmPlayer.Instance.point.maso);
            CommitImage.sprite = canPowerup ? CommitOkSprite : CommitNgSprite;
            CommitButton.interactable = canPowerup;

            // データを切り替え
            isActiveSkill = false;
            passiveSkillIndex = idx;
        }

        /// <summary>
        /// A missing table, or a table with no entry for the given level, hides every slot.
        /// Otherwise slot i shows required item i with its item number and count; with three
        /// required items and five slots, for example, slots 0 to 2 are set up and slots 3 and 4
        /// are hidden.
        /// </summary>
        private void SetRequireItems(dmCharaSkillLevelupData data, int level)
        {
            if (data == null)
            {
                foreach (var item in RequireItems)
                {
                    item.gameObject.SetActive(false);
                }
                return;
            }

            var items = data.level(level);
            if (items == null)
            {
                foreach (var item in RequireItems)
                {
                    item.gameObject.SetActive(false);
                }
                return;
            }

            for (int i = 0; i < RequireItems.Count; i++)
            {
                if (i >= items.Count)
                {
                    RequireItems[i].gameObject.SetActive(false);
                }
                else
                {
                    RequireItems[i].Setup(frameResource, items[i].no, items[i].number);
                }
            }
        }

        /// <summary>
        /// Hides every item slot; used when the shown skill is at its level cap.
        /// </summary>
        private void ResetRequireItems()
        {
            foreach (var item in RequireItems)
            {
                item.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// Loads the base-character selection scene for skill power-up, leaving this screen.
        /// </summary>
        public void OnClickChara()
        {
            // キャラ選択に遷移
            var setting = new dmChoseSkillPowerupBaseSetting();
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        /// <summary>
        /// Without an active skill, the switch steps through the passive skills and wraps back to
        /// index 0. With an active skill, the order is active, passive 0, passive 1 and so on to
        /// the last passive, then active again; with two passive skills it goes active → 0 → 1 →
        /// active.
        /// </summary>
        public void OnClickSwitchSkill()
        {
            if (!canActiveSKill)
            {
                int skillCount = chara.passiveSkillCount;

                // 次のパッシブスキルに
                if (passiveSkillIndex + 1 < skillCount)
                {
                    SetPassiveSkill(passiveSkillIndex + 1);
                }
                // 最初のパッシブスキルに
                else if (skillCount > 0)
                {
                    SetPassiveSkill(0);
                }
            }
            else
            {
                // アクティブスキルだったら
                if (isActiveSkill)
                {
                    // パッシブスキルに移動
                    SetPassiveSkill(0);
                }
                // パッシブスキルだったら
                else
                {
                    if (passiveSkillIndex + 1 < chara.passiveSkillCount)
                    {
                        // 次のパッシブスキルに移動
                        SetPassiveSkill(passiveSkillIndex + 1);
                    }
                    else
                    {
                        // アクティブスキルに移動
                        SetActiveSkill();
                    }
                }
            }
        }

        /// <summary>
        /// Checks again against the player's current items and maso and returns without doing
        /// anything if the power-up is not possible. Otherwise it hands the character, target and
        /// index to the animation scene, with index 0 for the active skill.
        /// </summary>
        public void OnClickCommit()
        {
            bool canPowerup = false;
            // アクティブスキル
            if (isActiveSkill)
            {
                canPowerup = chara.CanActiveSkillPowerup(dmPlayer.Instance.items, dmPlayer.Instance.point.maso);
            }
            // パッシブスキル
            else
            {
                canPowerup = chara.CanPassiveSkillPowerup(passiveSkillIndex, dmPlayer.Instance.items, dmPlayer.Instance.point.maso);
            }
            // 強化可能でなければ
            if (!canPowerup)
            {
                return;
            }
            // Animation
            var setting = new dmSkillPowerupAnimSetting()
            {
                chara = chara,
                target = isActiveSkill ? dmSkillPowerup.Target.ActiveSkill : dmSkillPowerup.Target.PassiveSkill,
                index = isActiveSkill ? 0 : passiveSkillIndex
            };
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        /// <summary>
        /// Returns to the organization top scene without changing anything.
        /// </summary>
        public void OnClickBack()
        {
            dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
        }
    }
}
