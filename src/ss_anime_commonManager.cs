/*
 * Plays the SpriteStudio prefabs in FileNameList one after another, passing rarelity_flg to each,
 * and loads the scene named result_pass when the last one ends. Update starts the entry at m_Index
 * whenever nothing is playing. The end callback clears m_ScriptRoot and advances m_Index, so the
 * next frame starts the next prefab. An empty list leaves m_Index at -1, and nothing plays.
 */
using UnityEngine;

/* ------------------------------------------------------------
		Animation ･SS5ProjectFile
/  --------------------------------------------------------- */
public class ss_anime_commonManager : MonoBehaviour {

	/// <summary>
	/// Holds the index of the entry to start next, or -1 when the list is empty.
	/// </summary>
	private int				m_Index;		// 最新要求
	private Script_SpriteStudio_Root	m_ScriptRoot;	// 現在インスタンスしてある表示物のスクリプト参照
	public int rarelity_flg;

	[SerializeField]
	public Script_SpriteStudio_ManagerDraw	RenderingView	= null;
	[SerializeField]
	public GameObject[]                     FileNameList    = null;

	public string result_pass;


	/* ----------------------------------------------
		Function	: アニメーション開始時のイベント関数.
	---------------------------------------------- */
	void Start()
	{
		m_Index      = 0;
		m_ScriptRoot = null;
	}

	/* ----------------------------------------------
		Function	: 毎フレームの処理を行う.
	---------------------------------------------- */
	void Update()
	{
		// Only one animation runs at a time: a new one starts only after the callback has cleared
		// m_ScriptRoot.
		if(m_ScriptRoot == null && 0 <= m_Index)
		{
			animationStart(m_Index);
		}
	}

	/* ----------------------------------------------
		Function	: アニメーションを開始する.
	---------------------------------------------- */
	void animationStart(int index)
	{
		// Alien Heightに登録が無いか、最後までアニメーションしたら,最初からやり直し.
		m_Index = -1;
		m_ScriptRoot = null;
		if(0 < FileNameList.Length)
		{
			// Wraps past the end; for example, 3 entries and index 3 give 0.
			m_Index = (index % FileNameList.Length);
			GameObject objectTemplate = FileNameList[m_Index];
			GameObject	objectNew = (GameObject)Instantiate(objectTemplate);
			// Each instance is shrunk to 1/100 on x and y, with z kept at 1.
			objectNew.transform.localScale= new Vector3(0.01f,0.01f,1); 
			if(objectNew != null)
			{
				m_ScriptRoot = Library_SpriteStudio.Utility.Parts.RootGetChild(objectNew);
				if(m_ScriptRoot != null)
				{
                        m_ScriptRoot.InstanceManagerDraw = RenderingView;
                        // Registering the callback before playback makes sure the end of the
                        // animation advances the sequence.
                        m_ScriptRoot.FunctionPlayEnd = callbackPlayEnd;

						// アニメーション開始
						m_ScriptRoot.AnimationPlay(rarelity_flg, 1, 0);

				}
			}
		}
	}

	/* ----------------------------------------------
		Function	: アニメーションの終了時のコールバック関数
	---------------------------------------------- */
	bool callbackPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
	{
			// Only the last entry triggers the scene load; for example, with 3 entries,
			// result_pass loads when the entry at index 2 ends.
			if (m_Index == FileNameList.Length - 1)
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene(result_pass);
				Debug.Log(m_Index);
				Debug.Log(FileNameList.Length);
			}

		m_ScriptRoot = null;
		// 次のアニメーション！
		m_Index++;
		return(false);
	}
}
