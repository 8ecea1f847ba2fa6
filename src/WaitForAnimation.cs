using UnityEngine;

/// <summary>
/// Coroutine yield instruction that waits while an animator plays a state: first until the layer
/// enters the named state (the state parameter was just changed, so the transition may take some
/// frames), then until the state has played once through or the layer has left it.
/// A state that never starts ends the wait after enterTimeout seconds; with stateOptional
/// (models that may have no such state, e.g. gimmicks) it also ends as soon as the layer is
/// neither in the state nor in a transition.
/// </summary>
public class WaitForAnimation : CustomYieldInstruction
{
	private const float enterTimeout = 3.0f;

	private readonly Animator animator;
	private readonly int layerIndex;
	private readonly string stateName;
	private readonly string charaName;
	private readonly bool stateOptional;
	private readonly float startTime;
	private bool entered = false;

	public WaitForAnimation(Animator animator, int layerIndex, string stateName, string charaName, bool stateOptional)
	{
		this.animator = animator;
		this.layerIndex = layerIndex;
		this.stateName = stateName;
		this.charaName = charaName;
		this.stateOptional = stateOptional;
		this.startTime = Time.time;
	}

	public override bool keepWaiting
	{
		get
		{
			if (animator == null || !animator.isActiveAndEnabled)
			{
				return false;
			}
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layerIndex);
			if (info.IsName(stateName))
			{
				entered = true;
				return info.normalizedTime < 1.0f;
			}
			if (entered || (stateOptional && !animator.IsInTransition(layerIndex)))
			{
				return false;
			}
			if (Time.time - startTime >= enterTimeout)
			{
				Debug.LogWarning("WaitForAnimation: " + charaName + " did not enter state " + stateName);
				return false;
			}
			return true;
		}
	}
}
