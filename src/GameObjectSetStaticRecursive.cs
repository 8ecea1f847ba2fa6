/*
 * Marks a GameObject hierarchy static from the bottom up. An object becomes static only when it
 * has no PlayableDirector, ParticleSystem or Animator and every one of its descendants was made
 * static too.
 */
using UnityEngine;
using UnityEngine.Playables;

public class GameObjectSetStaticRecursive
{
	public static void Execute(GameObject gameobject)
	{
		Execute(gameobject, gameobject.transform);
	}

	static bool Execute(GameObject obj, Transform trans)
	{
		bool doIt = true;
		// Every child is visited even after one fails, so eligible siblings are still marked, but
		// a single failure blocks all of its ancestors.
		if( trans.childCount > 0 ) {
			for( int i = 0; i < trans.childCount; ++i ) {
				var child = trans.GetChild(i);
				if( Execute(child.gameObject, child) == false ) {
					doIt = false;
				}
			}
		}
		if( doIt == true ) {
			var playable = obj.GetComponent<PlayableDirector>();
			var particle = obj.GetComponent<ParticleSystem>();
			var anim = obj.GetComponent<Animator>();
			if( playable == null && particle == null && anim == null ) {
				obj.isStatic = true;
				return true;
			}
		}
		return false;
	}
}
