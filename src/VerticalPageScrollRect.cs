/*
 * A ScrollRect that snaps its content vertically to whole pages of pageHeight, where page n sits
 * at anchored y = -n × pageHeight. Drags, arrow clicks and MovePage all start a 0.2-second iTween
 * whose per-step callback writes the content position. SetPage jumps there with no tween.
 * prevPageIndex is set to the target as soon as a move begins, so the start and finish events
 * report the destination page.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;

[Serializable]
public class VerticalPageScrollRect : ScrollRect
{

	/// <summary>
	/// Carries a page index to listeners.
	/// </summary>
	public class SlideEvent : UnityEvent<int> { }
	/// <summary>
	/// Returns false to veto a drag-driven change from previousPage to targetPage; the content then
	/// slides back.
	/// </summary>
	public delegate bool OnDragPermitter(VerticalPageScrollRect pageScrollRect, int targetPage, int previousPage);

	[SerializeField]
	public RectTransform contentPrefabItem;

	[SerializeField]
	public float pageHeight;

	public SlideEvent OnSlideStart = new SlideEvent();
	public SlideEvent OnSlideFinish = new SlideEvent();
	/// <summary>
	/// Page last targeted, not necessarily reached yet; it is the base for the drag and arrow
	/// logic.
	/// </summary>
	private int prevPageIndex = 0;

	public OnDragPermitter onDragPermit = null;

	protected override void Awake()
	{
		base.Awake();

		if (contentPrefabItem != null)
		{
			// With a prefab assigned, the page height always follows its height and overrides the
			// inspector value.
			pageHeight = contentPrefabItem.sizeDelta.y;
		}
	}

	public void SetPage(int pageIndex)
	{
		StopMovement();
		Vector2 scrollPos = content.anchoredPosition;
		scrollPos.y = pageHeight * pageIndex * -1;
		content.anchoredPosition = scrollPos;
		prevPageIndex = pageIndex;

		// Only the finish event fires here, because there is no slide to start.
		OnSlideFinish.Invoke(pageIndex);
	}

	public void MovePage(int pageIndex)
	{
		StopMovement();
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", this.content.anchoredPosition.y,
			"to", pageHeight * pageIndex * -1,
			"delay", 0,
			"time", 0.20f,
			"easeType", iTween.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdatePos",
			"onstarttarget", this.gameObject,
			"onstartparams", this,
			"onstart", "OnStart",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", this,
			"oncomplete", "OnComplete"
			));

		// Assigned immediately, so the tween's OnStart and OnComplete callbacks report this page.
		prevPageIndex = pageIndex;
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
		StopMovement();

		int pageIndex;
		// Rounds to the nearest page, e.g. height 400 and y -850 give -2.125, rounded to -2, so
		// page 2.
		pageIndex = Mathf.RoundToInt(this.content.anchoredPosition.y / pageHeight) * -1;
		if (pageIndex == prevPageIndex)
		{
			// A short drag that rounds back to the same page still turns the page if the final
			// pointer delta was at least 10 units.
			if (Mathf.Abs(eventData.delta.y) >= 10)
			{
				// An upward delta (positive y) steps to the previous page, a downward one to the
				// next.
				pageIndex += (int)Mathf.Sign(eventData.delta.y) * -1;
			}
		}

		if (onDragPermit != null && pageIndex != prevPageIndex)
		{
			// Only consulted when the page would change.
			if (onDragPermit(this, pageIndex, prevPageIndex) == false)
			{
				pageIndex = prevPageIndex;
			}
		}

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", this.content.anchoredPosition.y,
			"to", pageIndex * pageHeight * -1,
			"delay", 0,
			"time", 0.20f,
			"easeType", iTween.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdatePos",
			"onstarttarget", this.gameObject,
			"onstartparams", this,
			"onstart", "OnStart",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", this,
			"oncomplete", "OnComplete"
			));

		prevPageIndex = pageIndex;
	}

	public void OnClickArrowDown() 
	{
		StopMovement();
		int pageIndex = prevPageIndex;
		pageIndex += 1;

		Debug.Log("PageIndex: " + pageIndex);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", this.content.anchoredPosition.y,
			"to", pageIndex * pageHeight * -1,
			"delay", 0,
			"time", 0.20f,
			"easeType", iTween.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdatePos",
			"onstarttarget", this.gameObject,
			"onstartparams", this,
			"onstart", "OnStart",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", this,
			"oncomplete", "OnComplete"
			));

		prevPageIndex = pageIndex;
	}
	public void OnClickArrowUp()
	{
		Debug.Log("start");
		StopMovement();
		int pageIndex = prevPageIndex;
		pageIndex -= 1;

		Debug.Log("PageIndex: " + pageIndex);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", this.content.anchoredPosition.y,
			"to", pageIndex * pageHeight * -1,
			"delay", 0,
			"time", 0.20f,
			"easeType", iTween.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdatePos",
			"onstarttarget", this.gameObject,
			"onstartparams", this,
			"onstart", "OnStart",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", this,
			"oncomplete", "OnComplete"
			));

		prevPageIndex = pageIndex;
	}


	/// <summary>
	/// Receives the tweened y from iTween by name; x is kept unchanged.
	/// </summary>
	private void OnUpdatePos(float pos)
	{
		this.content.anchoredPosition = new Vector2(this.content.anchoredPosition.x, pos);
	}
	private void OnStart(object param)
	{
		OnSlideStart.Invoke(prevPageIndex);
	}
	private void OnComplete(object param)
	{
		OnSlideFinish.Invoke(prevPageIndex);
	}
}
