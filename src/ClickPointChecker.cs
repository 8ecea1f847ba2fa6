/*
 * With debug on, each left click raycasts every EventSystem raycaster at the mouse position and
 * logs the name of each object hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ClickPointChecker : MonoBehaviour {

	public bool debug;
	
	void Update()
	{
		if (debug && Input.GetMouseButtonDown(0))
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.position = Input.mousePosition;
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventData, results);

			foreach (RaycastResult result in results) {
				Debug.Log(result.gameObject.name);
			}
		}
	}
}
