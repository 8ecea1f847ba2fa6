/*
 * Slides the renderer's main texture horizontally by scrollSpeed units per second of game time,
 * updated every physics step.
 */
using UnityEngine;

public class ScrollUv_01 : MonoBehaviour {

	public Renderer rend;
	public float scrollSpeed = 0.5f;

	void Start () {
		rend = GetComponent<Renderer>();
	}
	
	void FixedUpdate () {

		float offset = Time.time * this.scrollSpeed;
		rend.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));  

	}
}
