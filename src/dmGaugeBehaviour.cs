/*
 * Animates a level gauge in real time from beforeLevel/beforeRatio to afterLevel/afterRatio, where
 * one full bar takes roopTime seconds. The caller runs Update each frame and reads level, ratio
 * and levelup through the refs until it returns false.
 */
using UnityEngine;

public class dmGaugeBehaviour {

	public dmGaugeBehaviour()
	{
	}

	public dmGaugeBehaviour(int beforeLevel, float beforeRatio, int afterLevel, float afterRatio, float roopTime = 1.0f)
	{
		Setup(beforeLevel, beforeRatio, afterLevel, afterRatio, roopTime);
	}

	public void Setup(int beforeLevel, float beforeRatio, int afterLevel, float afterRatio, float roopTime = 1.0f)
	{
		this.beforeLevel = beforeLevel;
		this.beforeRatio = beforeRatio;
		this.afterLevel = afterLevel;
		this.afterRatio = afterRatio;
		this.roopTime = roopTime;

		curlevel = beforeLevel;
		curratio = beforeRatio;

		starttime = Time.realtimeSinceStartup;
	}

	private int curlevel = 0;
	private float curratio = 0;
	private float starttime = 0.0f;

	private int beforeLevel = 0;
	private int afterLevel = 0;

	private float beforeRatio = 0.0f;
	private float afterRatio = 0.0f;

	private float roopTime = 0.0f;

	//return 継続ならtrue
	public bool Update(ref int level, ref float ratio, ref bool levelup)
	{
		if (curlevel < afterLevel) {
			level = curlevel;
			// Only the first level starts from beforeRatio. For example, with roopTime 1 and
			// beforeRatio 0.5, the bar hits 1 after 0.5 s; then levelup is set and the timer
			// restarts.
			ratio = CalcRatio(Time.realtimeSinceStartup, starttime, curlevel != beforeLevel ? 0.0f:beforeRatio);
			if (ratio >= 1.0f) {
				ratio = 1.0f;
				levelup = true;
				starttime = Time.realtimeSinceStartup;

				curlevel += 1;

				// Reaching the target level with afterRatio 0 ends here, with ratio 0 and levelup
				// still true.
				if (curlevel == afterLevel && afterRatio == 0.0f) {
					ratio = 0.0f;
					return false;
				}

			} else {
				levelup = false;
			}

			return true;

		} else {

			level = afterLevel;
			ratio = CalcRatio(Time.realtimeSinceStartup, starttime, curlevel != beforeLevel ? 0.0f:beforeRatio);
			levelup = false;

			if (ratio >= afterRatio) {
				ratio = afterRatio;
				return false;
			}
				
			return true;
		}


	}

	float CalcRatio(float nowTime, float startTime, float baseRatio) {
		
		// Only the remaining part is timed: with baseRatio 0.25 and roopTime 1, the ratio is 0.75
		// at 0.5 s and 1 from 0.75 s on, so the fill speed stays one bar per roopTime.
		float all = 1.0f - baseRatio;

		float alltime = all * roopTime;

		float gettime = nowTime - startTime;

		if (gettime >= alltime) {
			return 1.0f;
		} else {
			return (gettime / roopTime) + baseRatio;
		}
	}
}
