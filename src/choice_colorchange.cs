/*
 * Alternates the target object's Image between two sprites on each click, showing change2 on the
 * first click.
 */
using UnityEngine;
using UnityEngine.UI;

public class choice_colorchange : MonoBehaviour
{

    // 変更先の画像
    public Sprite change1;
    public Sprite change2;

    // 黄色い枠
    public GameObject change_target;
    // カウント　1で変更前の色==黄色。0で変更後の白い背景
    private int click_num = 1;

    /// <summary>
    /// The Image is fetched on every click, so change_target must carry an Image component.
    /// </summary>
    public void OnClick()
    {
        //イメージを取得。
        Image change_target_image = change_target.GetComponent<Image>();

        // 黄色い枠なら
        if (click_num == 1)
        {
            change_target_image.sprite = change2;
            click_num = 0;
        }
        else
        {
            change_target_image.sprite = change1;
            click_num = 1;
        }
    }
}
