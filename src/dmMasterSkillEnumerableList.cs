/*
 * Wraps a sequence of master skill ids as a sequence of dmMasterSkillData, looking each id up in
 * dmPlayer.Instance.masterskills only when Current is read. Ids missing from that table yield null
 * items rather than being skipped. Each GetEnumerator call starts a fresh enumeration of the id
 * source.
 */
using System.Collections;
using System.Collections.Generic;

public class dmMasterSkillEnumerableList : IEnumerable<dmMasterSkillData>
{
	public class MasterSkillEnumerator : IEnumerator<dmMasterSkillData>
	{
		IEnumerator<int> masterskills_;

		public MasterSkillEnumerator(IEnumerator<int> masterskills)
		{
			this.masterskills_ = masterskills;
		}

		public dmMasterSkillData Current
		{
			get {
				int id = masterskills_.Current;
				dmMasterSkillData skill = null;
				// The lookup happens on every read of Current, so two reads do two lookups and
				// each reflects the table's contents at that moment.
				return dmPlayer.Instance.masterskills.TryGetValue(masterskills_.Current, out skill) ? skill : null;
			}
		}

		object IEnumerator.Current
		{
			get {
				int id = masterskills_.Current;
				dmMasterSkillData skill = null;
				return dmPlayer.Instance.masterskills.TryGetValue(masterskills_.Current, out skill) ? skill : null;
			}
		}

		public bool MoveNext()
		{
			return this.masterskills_.MoveNext();
		}
		public void Reset()
		{
			this.masterskills_.Reset();
		}
		public void Dispose() 
		{
			this.masterskills_.Dispose();
			// Because the inner enumerator is nulled here, any use of this enumerator after
			// Dispose throws NullReferenceException.
			this.masterskills_ = null;
		}
	}

	IEnumerable<int> masterskills_ = null;

	public dmMasterSkillEnumerableList(IEnumerable<int> masterskills)
	{
		this.masterskills_ = masterskills;
	}

	public IEnumerator<dmMasterSkillData> GetEnumerator()
	{
		return new MasterSkillEnumerator(this.masterskills_.GetEnumerator());
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return new MasterSkillEnumerator(this.masterskills_.GetEnumerator());
	}
}
