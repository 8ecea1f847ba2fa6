/*
 * Pages through the entries of a tutorial set in a window, showing each page's screenshot,
 * message, optional mask and optional pointing cursor. Open resets to the first page, brings the
 * window to the front and activates it. The buttons step through pages until close fires onClose
 * and hides the window. current holds the index of the page shown and bounds the next and previous
 * steps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace Tutorial{
public class dmTutorialWindow : MonoBehaviour{

	[System.Serializable]
	public class OnCloseEvent : UnityEvent{}

	public dmTutorialWindow.OnCloseEvent onClose = new OnCloseEvent();

	public dmTutorialSet tutorialData;

	public Image ScreenShotImage;

	public Image MaskImage;

	public TextMeshProUGUI ExplainText;
	public TextMeshProUGUI PageText;

	public RectTransform CursorObject;

	public Image NextImage;
	public Image PrevImage;

	public Button NextButton;
	public Button PrevButton;
	public Button CloseButton;

	int current;
	
	public void Open(){
		SetPage(0);
		// As the last sibling, the window draws over the other children of its parent.
		this.transform.SetAsLastSibling();
		this.gameObject.SetActive(true);
	}

	private void Start ()
	{
		NextButton.onClick.AddListener(OnClickNext);
		PrevButton.onClick.AddListener(OnClickPrev);
		CloseButton.onClick.AddListener(OnClickClose);
	}

	void SetPage(int index){
		var page = tutorialData[index];

		current = index;

		ScreenShotImage.sprite = page.screenShot;
		ExplainText.text = page.message;
		// The page label is one-based, so index 2 of 5 pages shows 3/5. On the last page the next
		// arrow is hidden and its button is disabled.
		PageText.text = string.Format("{0}/{1}", index+1, tutorialData.Count);

		NextImage.gameObject.SetActive(index < tutorialData.Count - 1);
		PrevImage.gameObject.SetActive(index > 0);

		NextButton.interactable = index < tutorialData.Count - 1;
		PrevButton.interactable = index > 0;

		if (page.mask != null){
			MaskImage.gameObject.SetActive(true);
			MaskImage.sprite = page.mask;
		}		
		else{
			MaskImage.gameObject.SetActive(false);
		}
		var cur = page.cursor;
		if (cur.enable){
			CursorObject.gameObject.SetActive(true);
			CursorObject.rotation = Quaternion.Euler(CalcCursorRotate(cur.rotate));
			CursorObject.anchoredPosition = new Vector2(cur.x, cur.y);
			// Moving the cursor to last sibling draws it after its siblings.
			CursorObject.transform.SetAsLastSibling();
		}
		else{
			CursorObject.gameObject.SetActive(false);
		}
	}

	public void OnClickNext(){
		if (tutorialData != null && current < tutorialData.Count-1){
			SetPage(current+1);
		}
	}

	public void OnClickPrev(){
		if (tutorialData != null && current > 0){
			SetPage(current-1);
		}
	}

	public void OnClickClose(){
		onClose.Invoke();
		
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// LeftUp mirrors the arrow around y, the two Down values add a -90 degree turn around z, and
	/// RightUp and any other value keep the default orientation.
	/// </summary>
	Vector3 CalcCursorRotate(CursorRotate rotate){
		
		switch(rotate){
			case CursorRotate.LeftUp: return new Vector3(0f, 180f, 0f);
			case CursorRotate.LeftDown: return new Vector3(0f, 180f, -90f);
			case CursorRotate.RightDown: return new Vector3(0f, 0f, -90f);
			case CursorRotate.RightUp: return Vector3.zero;

			default: break;
		}
		return Vector3.zero;
	}
}
}
