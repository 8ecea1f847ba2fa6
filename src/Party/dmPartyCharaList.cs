/*
 * Returns to the previous scene, passing the character list's result along.
 */
using UnityEngine;

namespace Party
{
    public class dmPartyCharaList : MonoBehaviour
    {
        // 終了時のボタン処理
        public void OnFinish(dmCharaListResult result)
        {
            dmSceneController.Instance.LoadPreviousScene(result);
        }
    }
}
