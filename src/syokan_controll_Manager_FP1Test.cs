/*
 * Plays each prefab in FileNameList in turn through SpriteStudio, then loads the scene named by
 * result_pass. The fields m_Index and m_ScriptRoot carry the state between the methods. Update
 * starts the entry at m_Index while nothing is playing. The end callback clears the root and
 * advances the index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;



/// <summary>
/// SpriteStudio アニメーションテスト用サンプル.
/// </summary>
public class syokan_controll_Manager_FP1Test : MonoBehaviour
{

    [SerializeField]
    public Script_SpriteStudio_ManagerDraw RenderingView;

    /// <summary>
    /// 呼び出すアニメーションデータの配列.
    /// </summary>
    [SerializeField]
    public GameObject[] FileNameList;

    /// <summary>
    /// Scene loaded by callbackPlayEnd when the last entry finishes.
    /// </summary>
    public string result_pass;

    /// <summary>
    /// FileNameListのインデックス.
    /// </summary>
    private int m_Index;

    /// <summary>
    /// 再生中データの保持.
    /// </summary>
    private Script_SpriteStudio_Root m_ScriptRoot;

    private int rarelity_flg;
    /// <summary>
    /// 起動.
    /// </summary>
    private void Start()
    {
        m_Index = 0;
        m_ScriptRoot = null;
    }
    /// <summary>
    /// 更新処理.
    /// </summary>
    private void Update()
    {
       if ((m_ScriptRoot == null) && (0 <= m_Index))
       {
            animationStart(m_Index);
       }
    }

    /// <summary>
    /// アニメーション開始.
    /// </summary>
    /// <param name="index">FileNameListのインデックス.</param>
    private void animationStart(int index)
    {
        // If the list is empty, m_Index stays -1 and Update never calls this again.
        m_Index = -1;
        m_ScriptRoot = null;

        if (0 < FileNameList.Length)
        {
            // The index wraps to the list length: with 2 entries, index 2 becomes 0.
            m_Index = index % FileNameList.Length;
        

            GameObject rPrefabSource = FileNameList[m_Index];
            GameObject rDataNext = GameObject.Instantiate(rPrefabSource);
            rDataNext.transform.localScale = new Vector3(0.0093f, 0.0093f, 1.0f);
            if(rDataNext != null)
            {
                m_ScriptRoot = (Script_SpriteStudio_Root)Library_SpriteStudio.Utility.Parts.RootGetChild(rDataNext);
                if (m_ScriptRoot != null)
                {
                    m_ScriptRoot.InstanceManagerDraw = RenderingView;
                    m_ScriptRoot.FunctionPlayEnd = callbackPlayEnd;
                    // Both listed indexes give 0, and any other index keeps the field's previous
                    // value, which starts at 0.
                    if(m_Index==0)rarelity_flg=0;
                     else if(m_Index==1)rarelity_flg=0;
                     m_ScriptRoot.AnimationPlay(rarelity_flg, 0x01, 0, 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// 再生終了コールバック.
    /// </summary>
    /// <param name="InstanceRoot">再生終了したインスタンスへの参照.</param>
    /// <param name="ObjectControl">再生を開始したGameObject</param>
    private bool callbackPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
    {
        // Only the end of the last entry loads the result scene. Earlier entries just advance the
        // index.
        if(m_Index == FileNameList.Length - 1)
        {
            SceneManager.LoadScene(result_pass);
        }

        m_ScriptRoot = null;
        // The advanced index is read by the next Update, which calls animationStart with it.
        m_Index++;
        return(false);
    }

}
