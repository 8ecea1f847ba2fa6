/*
 * Copies a serialized sorting layer name and order onto every Renderer on this GameObject, both in
 * Awake and whenever the Inspector changes a value. ExecuteInEditMode makes this happen in the
 * editor too. The two properties store the value and then push it to the renderers, so code that
 * changes sorting at runtime should go through them rather than the fields.
 */
using UnityEngine;

/// <summary>
/// スプライトレイヤーを調整するイレギュラー君
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class SortingLayer : MonoBehaviour
{
    [SerializeField, SortingLayerAttribute]
    private string layerName = "Default";

    [SerializeField]
    private int orderInLayer;

    private Renderer _renderer;

    // 属性クラス
    private class SortingLayerAttribute : PropertyAttribute { };

    private void Awake()
    {
        // 設定（メインコンポーネント）
        this.LayerName = this.layerName;
        this.OrderInLayer = this.orderInLayer;
    }

    // インスペクターで値を変更すると起動する
    private void OnValidate()
    {
        // 設定（メインコンポーネント）
        this.LayerName = this.layerName;
        this.OrderInLayer = this.orderInLayer;
    }

    // レイヤー名
    public string LayerName
    {
        get { return this.layerName; }
        set
        {
            this.layerName = value;

            // レイヤー名
            //  "SortingLayer"とRendererでレイヤー名の「名前空間」が違うため設定時に同期させる必要がある
            Renderer[] renderers = this.GetComponents<Renderer>();
            // GetComponents covers every Renderer on the object, not only the one RequireComponent
            // guarantees.
            foreach (Renderer renderer in renderers)
            {
                renderer.sortingLayerName = this.layerName;
            }
        }
    }

    // レイヤー内での表示順設定
    public int OrderInLayer
    {
        get { return this.orderInLayer; }
        set
        {
            this.orderInLayer = value;

            // レイヤー内での表示順設定
            //  理由は上記の通り、Rendererに設定を反映させる
            Renderer[] renderers = this.GetComponents<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.sortingOrder = this.orderInLayer;
            }
        }
    }
}
