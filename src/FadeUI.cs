/*
 * Drives a cut-out mask: setting Range writes the value into the material's "_Range" property,
 * blits the texture through that material into the render texture, and then refreshes the Mask on
 * this object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(Mask))]
public class FadeUI : MonoBehaviour, IFade
{
  [SerializeField, Range(0.0f, 1.0f)] private float cutoutRange;
  [SerializeField] private Material mat;
  [SerializeField] private RenderTexture rt;
  [SerializeField] private Texture texture;

  public float Range
  {
    get { return cutoutRange; }
    set
    {
      cutoutRange = value;
      UpdateMaskCutout(cutoutRange);
    }
  }

  private void UpdateMaskCutout(float range)
  {
    mat.SetFloat("_Range", range);
    Graphics.Blit(texture, rt, mat);
    var mask = GetComponent<Mask>();
    // The Mask is disabled and enabled again after every blit, so it is rebuilt from the newly
    // drawn render texture.
    mask.enabled = false;
    mask.enabled = true;
  }
}
