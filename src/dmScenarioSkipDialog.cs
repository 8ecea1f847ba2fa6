/*
 * Asks whether to skip the scenario. Create instantiates it under the parent and pauses the
 * scenario player. Apply resumes, ends the scenario and runs the callback; Cancel only resumes.
 * Both then close with the animation when an Animator exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class dmScenarioSkipDialog : MonoBehaviour
{
	public Button ApplyButton;
	public Button CancelButton;
	private System.Action call_;
	private AdvEngine engine_;

	public static dmScenarioSkipDialog Create(dmScenarioSkipDialog prefab, RectTransform parent, AdvEngine engine, System.Action call)
	{
		dmScenarioSkipDialog dialog = Instantiate<dmScenarioSkipDialog>(prefab, parent);
		dialog.Setup(engine, call);
		return dialog;
	}

	private void Setup(AdvEngine engine, System.Action call)
	{
		// The pause lasts until one of the buttons resumes the player.
		engine.ScenarioPlayer.Pause();
		engine_ = engine;
		call_ = call;
	}

	private void Start()
	{
		ApplyButton.onClick.AddListener(OnClickApply);
		CancelButton.onClick.AddListener(OnClickCancel);
	}
	private void OnClickApply()
	{
		if(engine_ != null)
		{
			engine_.ResumeScenario();
			engine_.EndScenario();
		}
		if(call_ != null)
		{
			// Runs after EndScenario; dmScenarioController uses it to set SkipEnd.
			call_();
		}

		Close();
	}
	private void OnClickCancel()
	{
		if(engine_ != null)
		{
			engine_.ResumeScenario();
		}

		Close();
	}
	private void Close()
	{
		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			GameObject.Destroy(gameObject, 0.3f);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
}
