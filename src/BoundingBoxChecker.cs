using UnityEngine;

public class BoundingBoxChecker : MonoBehaviour{

	[SerializeField]
	Vector3 size;

    [SerializeField]
    Vector3 center;

    /// <summary>
    /// Editor gizmo only; it writes the mesh bounds into the serialized size and center fields so
    /// they can be read in the Inspector.
    /// </summary>
    private void OnDrawGizmosSelected()
	{
        if (GetComponent<MeshFilter>() == null)
        {
            return;
        }
		// Reading .sharedMesh keeps this object on the shared mesh asset in the editor.
		var mesh = GetComponent<MeshFilter>().sharedMesh;
		if (mesh == null)
		{
			return;
		}
		mesh.RecalculateBounds();

		var b = mesh.bounds;
        // 赤色に設定
        Gizmos.color = new Color(1, 0, 0, 0.5f);
        // バウンディングボックスの表示 // (中心点, 大きさ)
        Gizmos.DrawCube(b.center, b.size);

        size = b.size;
        center = b.center;
	}
}
