/*
 * A small reward icon cell. Setup only stores the reward and its flags and clears initialized_.
 * The next Update runs Initialize, which resets the visuals and either starts LoadImage or shows
 * the unknown frame. LoadImage applies the texture and the rarity sprites, and sets loaded_ even
 * when there is no texture. Clicks go to call_, which is the detail dialog by default.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class dmItemMaterialSmall : MonoBehaviour {

	public Image ItemImage;
	public Image FrameImage;
	public Image BgImage;
    public Image AlreadyAcquireImage;
    public TextMeshProUGUI NumberText;
    public Button ClickButton;

	public dmItemDialog itemDialogPrefab;

	private dmRewardData reward_ = null;
	private dmItemFrameResource frameResource_ = null;

	private System.Action<dmItemMaterialSmall> call_;

	private bool alreadyAcquire_ = false;
	private bool initialized_ = false;
	private bool unknown_ = false;
	private bool loaded_ = false;

	private bool visible_ = true;

	private Coroutine loadCoroutine_ = null;

	public dmRewardData reward { get { return reward_; } }
	public bool unknown { get { return unknown_; } }
	public bool alreadyAcquire { get { return alreadyAcquire_; } }
	public bool visible { get { return visible_; } }
	public bool loaded { get { return loaded_; } }

	// Use this for initialization
	void Start () {
        
		// Start runs before this component's first Update, so these hidden defaults are in place
		// before Initialize; BgImage is left untouched.
		ClickButton.onClick.AddListener(OnClick);
		ItemImage.gameObject.SetActive(false);
        FrameImage.gameObject.SetActive(false);
        AlreadyAcquireImage.gameObject.SetActive(false);
		NumberText.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {

		if (initialized_ == false && reward_ != null) {
			Initialize();
		}
	}

	void Initialize() {

		// A repeated Setup stops the running load, so a slow earlier texture cannot overwrite the
		// newer reward's images.
		if (loadCoroutine_ != null) {
			StopCoroutine(loadCoroutine_);
			loadCoroutine_ = null;
		}

		ItemImage.gameObject.SetActive(false);
		FrameImage.gameObject.SetActive(visible);
		BgImage.gameObject.SetActive(visible);
		AlreadyAcquireImage.gameObject.SetActive(alreadyAcquire && visible);
		NumberText.gameObject.SetActive(false);
		
		if (unknown == false) {

			loaded_ = false;
			if(reward.isDisplayNumber) {
				NumberText.text = "x" + reward.number.ToString();
			}else {
				NumberText.text = string.Empty;
			}

			loadCoroutine_ = StartCoroutine(LoadImage());

		} else {
			// Unknown rewards skip loading: only the frame shows, using UnknownSmallImage, and the
			// cell counts as loaded at once.
			FrameImage.sprite = frameResource_.UnknownSmallImage;
			loaded_ = true;
		}

		// This replaces any callback given to SetOnClick before Initialize ran, so a custom
		// handler must be set after initialization.
		SetOnDetailDialog();

		initialized_ = true;
		
		return;
	}

	IEnumerator LoadImage() {

		Texture2D texture = null;

		yield return reward.resource.Load<Texture2D>(
			(Texture2D t, bool r, string m) => {
				texture = t;
			});

		// With no texture, the item image stays hidden and the frame and background keep their
		// earlier sprites; only loaded_ changes.
		if (texture != null) {
			Sprite sprite = Sprite.Create(
				texture,
				new Rect(0.0f, 0.0f, texture.width, texture.height),
				Vector2.zero);
			ItemImage.sprite = sprite;

			FrameImage.sprite = frameResource_.GetItemFrameSprite(reward.rarity);
			BgImage.sprite = frameResource_.GetItemBgSprite(reward.rarity);

			// Applies the visibility stored by Setup, or by the last SetVisible, now that the
			// sprites are in place.
			SetVisible (visible);
		}

		loaded_ = true;

		yield break;
	}

	//-- 以下utility --//

	public void Setup(
		dmRewardData reward,
		dmItemFrameResource frameResource,
		bool unknown,
		bool alreadyAcquire = false,
		bool visible = true) {

		reward_ = reward;
		frameResource_ = frameResource;
		unknown_ = unknown;
		alreadyAcquire_ = alreadyAcquire;

		visible_ = visible;

		initialized_ = false;
					
	}
	public void SetOnClick(System.Action<dmItemMaterialSmall> call) {
		call_ = call;
	}


	public void SetOnDetailDialog() {
		call_ = OpenItemDetailDialog;
	}

	public void SetVisible(bool visible) {

		if (unknown == false) {
			ItemImage.gameObject.SetActive (visible);
			FrameImage.gameObject.SetActive (visible);
			AlreadyAcquireImage.gameObject.SetActive (alreadyAcquire && visible);
			NumberText.gameObject.SetActive (visible);
		} else {
			ItemImage.gameObject.SetActive (false);
			FrameImage.gameObject.SetActive (visible);
			AlreadyAcquireImage.gameObject.SetActive (false);
			NumberText.gameObject.SetActive (false);
		}

		visible_ = visible;
	}

	void OpenItemDetailDialog(dmItemMaterialSmall owner)
	{
		if (itemDialogPrefab == null)return;

		if (unknown) {
			return;
		}

		// The dialog is parented to the RectTransform of a GameObject named "Canvas", which
		// GameObject.Find must be able to locate.
		dmItemDialog dialog = dmItemDialog.Create (itemDialogPrefab, GameObject.Find ("Canvas").GetComponent<RectTransform> (), owner.reward);
	}

	void OnClick() {
		
		if(call_ != null)
			call_( this );
	}

}
