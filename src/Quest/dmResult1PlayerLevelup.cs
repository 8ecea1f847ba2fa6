/*
 * Fills a level-up panel that compares the player's stats before and after a quest win. The before
 * and after levels come from a dmResult1Player, and the per-level stats come from the player
 * table. The Before and After groups each show the level as digit sprites, plus mana, max mana,
 * friend limit and stamina. Only After is recolored, with green where a stat rose. A master skill
 * reward is shown when the win result lists one that the master skill table knows, and its icon
 * loads asynchronously. The done flag turns true on the first click of ClickTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmResult1PlayerLevelup : MonoBehaviour
    {
        [Serializable]
        public struct LevelupData
        {
            public List<Image> LevelImage;
            public TextMeshProUGUI ManaText;
            public TextMeshProUGUI MaxManaText;
            public TextMeshProUGUI FriendLimitText;
            public TextMeshProUGUI MaxStaminaText;
            public TextMeshProUGUI StaminaText;

            /// <summary>
            /// The table row holds the max stamina, which goes to MaxStaminaText, while StaminaText
            /// shows the separate stamina value passed in.
            /// </summary>
            public void Setup(int level, int stamina, dmLevelupPlayerData spec, List<Sprite> LevelNumberImages)
            {
                SetLevelImage(level, LevelNumberImages);

                ManaText.text = spec.mana.ToString();
                MaxManaText.text = spec.maxmana.ToString();
                FriendLimitText.text = spec.friend.ToString();
                MaxStaminaText.text = spec.stamina.ToString();
                StaminaText.text = stamina.ToString();
            }

            /// <summary>
            /// Each flag only picks green or white for its text; StaminaText is orange whatever the
            /// flags are.
            /// </summary>
            public void SetupColor(bool manaUp, bool maxmanaUp, bool friendlimitUp, bool maxstaminaUp)
            {
                ManaText.color = manaUp ? Green : White;
                MaxManaText.color = maxmanaUp ? Green : White;
                FriendLimitText.color = friendlimitUp ? Green : White;
                MaxStaminaText.color = maxstaminaUp ? Green : White;
                StaminaText.color = Orange;
            }

            /// <summary>
            /// Digits are written least significant first, so slot 0 holds the ones digit. For
            /// example, level 123 puts sprite 3 in slot 0, 2 in slot 1 and 1 in slot 2, leaving
            /// loop at 3. Level 0 still writes one "0" digit. LevelNumberImages is indexed by digit
            /// value, so it needs sprites for 0 to 9 in order, and LevelImage needs a slot for
            /// every digit.
            /// </summary>
            void SetLevelImage(int level, List<Sprite> LevelNumberImages)
            {
                int loop = 0;
                while (true)
                {
                    int number = level % 10;
                    bool next = level >= 10;

                    LevelImage[loop].sprite = LevelNumberImages[number];

                    level /= 10;
                    loop++;
                    if (!next) break;
                }

                // Slots above the highest digit are hidden so no stale digit shows; nothing here
                // turns them back on.
                while (loop < LevelImage.Count)
                {
                    LevelImage[loop].gameObject.SetActive(false);
                    loop++;
                }
            }
        }

        [Serializable]
        public class MasterSkillData
        {
            public GameObject DataObject;
            public Image IconImage;
            public TextMeshProUGUI NameText;
            public TextMeshProUGUI FixedText;
        }

        public LevelupData Before;
        public LevelupData After;
        public MasterSkillData MasterSkill;

        public Button ClickTarget;

        public List<Sprite> LevelNumberImages;

        public static readonly Color Green = new Color32(85, 255, 0, 255);
        public static readonly Color Orange = new Color32(255, 170, 0, 255);
        public static readonly Color White = new Color32(255, 255, 255, 255);

        bool done_ = false;
        public void Setup(dmResult1Player player)
        {
            dmLevelupExpDataSet<dmLevelupPlayerData> stats = dmParams.PlayerTable();
            dmLevelupPlayerData beforeStat = stats.level(player.beforeLevel);
            dmLevelupPlayerData nowStat = stats.level(player.afterLevel);

            // Before stamina is the snapshot stored in the win result, while After reads the
            // player's current stamina.
            Before.Setup(player.beforeLevel, dmQuest.Instance.WinResult.beforePlayer.stamina, beforeStat, LevelNumberImages);
            After.Setup(player.afterLevel, dmPlayer.Instance.stamina.current, nowStat, LevelNumberImages);
            After.SetupColor(
                nowStat.mana > beforeStat.mana,
                nowStat.maxmana > beforeStat.maxmana,
                nowStat.friend > beforeStat.friend,
                nowStat.stamina > beforeStat.stamina);

            dmMasterSkillData masterData = null;
            bool plural = false;
            {
                // 有効なマスタースキルを検索
                if (dmQuest.Instance != null
                    && dmQuest.Instance.WinResult != null
                    && dmQuest.Instance.WinResult.rewardMasterskills.Count > 0)
                {
                    // noSet counts distinct reward numbers found in the table, so two rewards with
                    // the same number count once and plural stays false.
                    var noSet = new HashSet<int>();
                    foreach (Api.My.MasterSkillData data in dmQuest.Instance.WinResult.rewardMasterskills)
                    {
                        // masterData is overwritten on each pass, so after the loop it holds the
                        // lookup result for the last reward in the list.
                        masterData = dmMasterSkillDataSet.Get().Find(data.no);
                        if (masterData != null)
                        {
                            noSet.Add(data.no);
                        }
                    }
                    plural = noSet.Count > 1;
                }
            }

            if (masterData != null)
            {
                // The icon stays hidden until a sprite arrives, so a failed load leaves no empty
                // image.
                MasterSkill.IconImage.gameObject.SetActive(false);

                MasterSkill.NameText.text = "\"" + masterData.name + "\"";
                if (plural)
                {
                    // Without plural, FixedText keeps whatever text the prefab already has.
                    MasterSkill.FixedText.text = "などを取得！";
                }

                StartCoroutine(LoadMasterSkillIcon("mastericon/", masterData.icon_bundle_name, masterData.icon_asset_name));
            }
            else
            {
                MasterSkill.DataObject.SetActive(false);
            }
        }

        public bool done { get { return done_; } }

        // Start is called before the first frame update
        void Start()
        {

            // Start plays the level-up sound once when the panel first becomes active.
            dmQuest.Instance.winSe.PlayPlayerLevelup();

            ClickTarget.onClick.AddListener(() =>
            {
                done_ = true;
            });
        }

        private IEnumerator LoadMasterSkillIcon(string prefix, string bundle, string icon)
        {
            // The callback ignores its bool and string arguments and only acts on a non-null
            // sprite.
            yield return dmBundleManager.Get().LoadSprite(prefix, bundle, icon, (Sprite sprite, bool r, string m) =>
            {
                if (sprite != null)
                {
                    MasterSkill.IconImage.gameObject.SetActive(true);
                    MasterSkill.IconImage.sprite = sprite;
                }
            });
        }
    }
}
