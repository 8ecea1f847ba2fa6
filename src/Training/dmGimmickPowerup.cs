/*
 * Runs the gimmick power-up screen: a base character, material characters shown in fixed feed
 * slots, and a preview of the resulting level, experience gauge, HP and maso cost. Start reads the
 * target and materials from the scene setting, fills the status area through SetupBaseChara or
 * clears it through ResetBaseChara, and finally waits for the base card image to load. The usemaso
 * value computed in SetupBaseChara is reused by OnClickCommit as a guard. The buttons lead to the
 * base and feed selection scenes, back to the organization top, or to the training animation
 * scene, with a confirmation first when a material has rarity 4 or more.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Training
{
    /// <summary>
    /// SceneID.GimmickPowerUpのコントローラー
    /// </summary>
    public class dmGimmickPowerup : MonoBehaviour
    {
        /// <summary> ベースキャラ画像</summary>
        public Image BaseCharaImage = null;
        /// <summary> ベースキャラ戻るボタン</summary>
        public Button BaseCharaBackButton = null;
        /// <summary> フィード画像。４個固定。</summary>
        public dmTrainingFeedItem[] FeedItems;
        /// <summary> フィードボタン</summary>
        public Button FeedButton = null;
        /// <summary> ベースキャラ未設定時無効</summary>
        public GameObject CharaStatusObject = null;
        /// <summary> レベル</summary>
        public TMPro.TextMeshProUGUI LevelText = null;
        /// <summary> 最大レベル</summary>
        public TMPro.TextMeshProUGUI MaxLevelText = null;
        /// <summary> 経験値ゲージ</summary>
        public dmTrainingExpGauge ExpGauge = null;
        /// <summary> 獲得経験値</summary>
        public TMPro.TextMeshProUGUI GetExpText = null;
        /// <summary>
        /// Container for the HP texts; shown only when the target has a positive maxHp.
        /// </summary>
        public GameObject HpObject = null;
        /// <summary> HP</summary>
        public TMPro.TextMeshProUGUI HpText = null;
        /// <summary> 追加Hp</summary>
        public TMPro.TextMeshProUGUI HpCoefText = null;
        /// <summary> 消費魔争スプライトボタン</summary>
        public TMPro.TextMeshProUGUI UseMasoText = null;
        /// <summary> 所持魔争スプライトボタン</summary>
        public TMPro.TextMeshProUGUI NowMasoText = null;
        /// <summary> 決定ボタン</summary>
        public Button ApplyButton = null;
        /// <summary> もどるボタン</summary>
        public Button BackButton = null;

        /// <summary> OKボタンの画像</summary>
        public Sprite OkButtonSprite;
        /// <summary> NGボタンの画像</summary>
        public Sprite NgButtonSprite;

        /// <summary>
        /// Instantiated under the object named "Canvas" when a commit includes a rare material.
        /// </summary>
        public dmTrainingConfirmDialog confirmDialogPrefab = null;

        /// <summary>
        /// Filled from the scene setting in Start; materials is replaced with an empty list there
        /// when null, so later Count checks need no null test.
        /// </summary>
        private dmCharacter target = null;
        private List<dmCharacter> materials = null;
        /// <summary>
        /// Maso cost computed by SetupBaseChara; stays 0 when no target is set.
        /// </summary>
        private int usemaso = 0;

        /// <summary>
        /// 開始
        /// </summary>
        private IEnumerator Start()
        {
            // ボタンデリゲートの登録
            BaseCharaImage.GetComponent<Button>().onClick.AddListener(OnClickBaseChara);
            BaseCharaBackButton.onClick.AddListener(OnClickBaseChara);
            FeedButton.onClick.AddListener(OnClickFeedChara);
            ApplyButton.onClick.AddListener(OnClickCommit);
            BackButton.onClick.AddListener(OnClickBack);

            // 素材の取得
            dmGimmickPowerupSetting setting = dmSceneController.Instance.sceneSettting as dmGimmickPowerupSetting;
            // A missing setting or one of another type leaves target null, which leads to the
            // empty state.
            if(setting != null)
            {
                target = setting.target;
                materials = setting.materials;
            }

            // Lets SetupBaseChara, the slot loop and OnClickCommit all rely on Count.
            if(materials == null)
            {
                materials = new List<dmCharacter>();
            }

            // 値の表示
            if (target != null)
            {
                SetupBaseChara();
            }
            else
            {
                ResetBaseChara();
            }
            // Material i fills slot i, and slots past the material count are hidden.
            for (int i = 0; i < materials.Count; i++)
            {
                FeedItems[i].SetupChara(materials[i]);
            }
            for (int i = materials.Count; i < FeedItems.Length; i++)
            {
                FeedItems[i].gameObject.SetActive(false);
            }

            // 画像の取得
            if(target != null)
            {
                // Image loading is the last step and the coroutine waits for it; without a target
                // the image object is hidden instead.
                yield return dmBundleManager.Get().LoadImage("chara/",
                    target.card_bundle_path, target.card_asset_path, BaseCharaImage);
            }
            else
            {
                BaseCharaImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// ベースキャラボタン押し
        /// </summary>
        public void OnClickBaseChara()
        {
            // ベースキャラの選択画面に遷移
            dmSceneController.Instance.LoadScene(new dmChoseTrainingGimmickBaseSetting(this.target));
        }

        /// <summary>
        /// フィードキャラボタン押し
        /// </summary>
        public void OnClickFeedChara()
        {
            // ベースキャラ未選択時、最大レベルのキャラは選択画面に行けない
            if (this.target == null ||
                this.target.level == this.target.maxLevel)
            {
                // Feeding is blocked without a base and when the base is already at maxLevel.
                return;
            }

            //フィードキャラの選択画面に遷移
            dmSceneController.Instance.LoadScene(new dmChoseGimmickFeedSetting(this.target, this.materials));
        }

        /// <summary>
        /// 決定ボタン押し
        /// </summary>
        public void OnClickCommit()
        {
            // ベースキャラと素材キャラ未選択時、押せない
            if(this.target == null ||
                this.materials.Count == 0 ||
                this.usemaso > dmPlayer.Instance.point.maso)
            {
                // Returns without action when there is no base or no material, or when usemaso
                // exceeds the player's maso; an equal amount is allowed.
                return;
            }

            bool hasRareCharacter = false;
            foreach (dmCharacter chara in materials)
            {
                if (chara.elem.rarity >= 4)
                {
                    hasRareCharacter = true;
                }
            }

            // With a rare material, only a true result from the dialog moves on to the animation
            // scene; any other result leaves the screen as it is.
            if (hasRareCharacter)
            {
                // レア度4以上の素材キャラを含む場合
                dmTrainingConfirmDialog dialog = Instantiate(confirmDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
                dialog.OnClose.AddListener((result) => {
                    if (result == true)
                    {
                        // 演出シーンに遷移
                        dmSceneController.Instance.LoadScene(new dmTrainingAnimSetting(this.target, this.materials));
                    }
                });
            }
            else
            {
                // 演出シーンに遷移
                dmSceneController.Instance.LoadScene(new dmTrainingAnimSetting(this.target, this.materials));
            }

        }

        /// <summary>
        /// もどるボタン押し
        /// </summary>
        public void OnClickBack()
        {
            //組織 TOPに遷移
            dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
        }

        /// <summary>
        /// ベースキャラ表示
        /// </summary>
        private void SetupBaseChara()
        {
            // Computes the same preview as the feed selection screen: feed exp against the
            // target's division, the total todexp, and the level it reaches, capped at maxLevel.
            this.CharaStatusObject.SetActive(true);

            int getexp = 0;
            foreach (dmCharacter chara in this.materials)
            {
                getexp += chara.CalcTrainingExp(target.division);
            }

            int todexp = this.target.exp + getexp;

            dmLevelupExpDataSet<dmLevelupPlayerData> table = dmParams.PlayerTable();
            dmLevelupExpDataSet<dmLevelupExpData> exptable = dmParams.CharaExpTable(this.target.elem.type);
            int lv = exptable.FindLevel(todexp);
            if (lv > this.target.maxLevel)
            {
                lv = this.target.maxLevel;
            }

            // Cost is the maso value of the current level times the material count, e.g. 4
            // materials at 30 cost 120.
            usemaso = exptable.level(this.target.level).maso * this.materials.Count;

            // レベル
            this.LevelText.text = lv.ToString();
            // 最大レベル
            this.MaxLevelText.text = target.maxLevel.ToString();
            // 獲得経験値
            this.GetExpText.text = todexp.ToString();

            // 消費魔争
            this.UseMasoText.text = usemaso.ToString();
            // 所持魔争
            this.NowMasoText.text = dmPlayer.Instance.point.maso.ToString();

            //経験値ゲージの横幅を設定する。
            float now = 1.0f;
            // Both gauge fractions default to 1, a full bar, which is what stays when the level is
            // at the cap.
            float predicted = 1.0f;

            // Exp Rate
            if (this.target.level < this.target.maxLevel)
            {
                // Progress through the current level: exp above this level's cumulative total
                // divided by the next level's step size. Example: totalexp 100, exp 130 and a step
                // of 60 give 0.5.
                now = (this.target.exp - exptable.level(this.target.level).totalexp) * 1.0f / exptable.level(this.target.level + 1).exp;
            }
            if (lv < this.target.maxLevel)
            {
                // The same fraction for the predicted level and todexp, so the gauge can show the
                // current and predicted fill together.
                predicted = (todexp - exptable.level(lv).totalexp) * 1.0f / exptable.level(lv + 1).exp;
            }

            // *** 経験値ゲージ周り ***
            this.ExpGauge.Set(now, predicted);

            // HP周りはある時だけ
            if (this.target.maxHp > 0)
            {
                // Predicted max HP is the element's HP at the predicted level plus the character's
                // hpCoef.
                int todhp = this.target.elem.CalcMaxHp(lv) + this.target.hpCoef;

                // hp
                this.HpObject.SetActive(true);
                this.HpText.text = todhp.ToString();
                // hp coef
                this.HpCoefText.text = this.target.hpCoef.ToString();
            }
            else
            {
                this.HpObject.SetActive(false);
            }            

            // Apply is enabled only with at least one material and a cost the player can pay, the
            // same conditions OnClickCommit checks.
            if (this.usemaso <= dmPlayer.Instance.point.maso && this.materials.Count > 0)
            {
                this.ApplyButton.GetComponent<Image>().sprite = OkButtonSprite;
                this.ApplyButton.interactable = true;
            }
            else
            {
                this.ApplyButton.GetComponent<Image>().sprite = NgButtonSprite;
                this.ApplyButton.interactable = false;
            }
        }

        /// <summary>
        ///  ベースキャラを初期状態の表示する
        /// </summary>
        private void ResetBaseChara()
        {
            // Empty state: hides the status area, shows zero cost and the current maso, and
            // disables Apply.
            this.CharaStatusObject.SetActive(false);
            this.UseMasoText.text = "0";
            this.NowMasoText.text = dmPlayer.Instance.point.maso.ToString();
            this.ApplyButton.GetComponent<Image>().sprite = NgButtonSprite;
            this.ApplyButton.interactable = false;
        }
    }

    /// <summary> SceneID.GimmickPowerUpのコントローラに引き渡すデータ</summary>
    public class dmGimmickPowerupSetting : dmSceneController.ISceneSetting
    { 
        public dmCharacter target;
        public List<dmCharacter> materials;

        /// <summary>
        /// materials may be omitted; Start turns a null list into an empty one.
        /// </summary>
        public dmGimmickPowerupSetting(dmCharacter target, List<dmCharacter> materials = null)
        {
            this.target = target;
            this.materials = materials;
        }

        public string sceneName { get { return "04310_gimmick_powerup"; } }
    }
}
