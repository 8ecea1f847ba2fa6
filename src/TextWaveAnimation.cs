using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// テキストを文字ごとに上下移動させます
/// </summary>
public class TextWaveAnimation : BaseMeshEffect
{
    /// <summary>
    /// Time accumulated since the last mesh refresh, in seconds.
    /// </summary>
    float 		time;
    float 		rad;
    float 		wordstep;	
    public float loop 			= 2.0f;		//POP周期
    public float popheight 		= 30.0f;	//POPの高さ
    bool 		first 			= true;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        List<UIVertex> vectors = new List<UIVertex>();
        vh.GetUIVertexStream(vectors);
        if (first && vectors.Count >= 6)
        {
            first = false;
            // Each character is one quad of six vertices, so the phase step spreads one full sine
            // cycle over the text. It is computed once, so later changes to the text length keep
            // the old step; it waits until the text has at least one character.
            wordstep = 2 * UnityEngine.Mathf.PI / (vectors.Count / 6);
        }

        TextMove(ref vectors);

        vh.Clear();
        vh.AddUIVertexTriangleStream(vectors);
    }

    void TextMove(ref List<UIVertex> vertices)
    {
        for (int i = 0; i < vertices.Count / 6; i++)
        {
            UnityEngine.Vector3 v = new UnityEngine.Vector3(0, UnityEngine.Mathf.Sin(rad + wordstep * i) * popheight, 0);
            int index = i * 6;

            for (int j = 0; j < 6; j++)
            {
                UIVertex vertex = vertices[index + j];
                vertex.position = vertex.position + v;
                vertices[index + j] = vertex;
            }
        }
    }

    void Update()
    {
        time += UnityEngine.Time.deltaTime;
        // The mesh is rebuilt at most about every 0.05 s. The phase advances by the elapsed
        // fraction of the loop period, so loop = 2 gives one full wave every 2 seconds.
        if (time > 0.05f)
        {
            rad += time / loop * 2 * UnityEngine.Mathf.PI;
            time = 0;
            GetComponent<Graphic>().SetVerticesDirty();
        }
    }
}
