using UnityEngine;
using UnityEngine.UI;

public class dmSceneChanger : MonoBehaviour
{
    public System.Action call;

	public float change_time = 0.5f;


	// Use this for initialization
	void Start()
	{
		Initialize();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	/// <summary>
	/// Plays the close effect, hides all objects tagged SpriteStudio by scaling them to zero, then
	/// runs the switch after change_time seconds.
	/// </summary>
	void Initialize()
	{
		// シーンを閉じる演出
		GameObject canvas = GameObject.Find("Canvas");
		Animator animator = canvas.GetComponent<Animator>();
		if (animator)
		{
			animator.SetTrigger("scene_close");
		}
		// close anim (all SpriteStudio objects)
		var sprites = GameObject.FindGameObjectsWithTag("SpriteStudio");
		foreach (var sprite in sprites)
		{
			sprite.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		}
		// Invoke finds Load by name, so renaming that method stops the scene switch.
		Invoke("Load", change_time);
	}

	void Load()
	{
        if (call != null)
        {
            call();
        }
    }
}
