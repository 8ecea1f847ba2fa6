/*
 * Creates prefab under the Canvas found by canvasName, then destroys destroy_prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class prefab_changer : MonoBehaviour
{
    public GameObject prefab;
    public GameObject destroy_prefab;
    public string canvasName = "Canvas";//キャンバスの名前

    [SerializeField]
    public void Prefab_Change()
    {
        GameObject canvas = GameObject.Find(canvasName);
        // Passing false keeps the prefab's local layout instead of its world position.
        GameObject Button_Clone = Instantiate(prefab, canvas.GetComponent<RectTransform>(), false);
        Destroy(destroy_prefab);
    }
}
