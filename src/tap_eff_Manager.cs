/*
 * On each left mouse press, creates a copy of obj at the clicked point, puts it under the object
 * named View, shrinks it, and destroys it 0.3 seconds later.
 */
using UnityEngine;

public class tap_eff_Manager : MonoBehaviour {
    public GameObject obj;
    Vector3 clickPosition;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (Input.GetMouseButtonDown(0))
        {
            clickPosition = Input.mousePosition;
            clickPosition.z = 10f; // Cameraが2D視点なので奥-手前が存在せず、
                                   // 生成オブジェクトのZが0となるためカメラから離れるように調整
            GameObject effect = Instantiate(obj, Camera.main.ScreenToWorldPoint(clickPosition), obj.transform.rotation);
            effect.transform.parent = GameObject.Find("View").transform;
            // The scale is set after parenting, so it is relative to View.
            effect.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            Destroy(effect, 0.3f);
        }

    }
}
