/*
 * Resets this object's Animator, fetched once and cached, whenever the component is disabled.
 */
using UnityEngine;

public class AnimationResetter : MonoBehaviour {

	Animator anim_;

    Animator anim
    {
        get
        {
			if (anim_ == null){
				anim_ = GetComponent<Animator>();
			}
        	return anim_;
		}
    }

    private void OnDisable()
    {
        // Animatorを初期状態に戻す
        anim.Rebind();
    }
}
