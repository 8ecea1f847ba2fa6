/*
 * Wraps a serialized list of tutorial pages and exposes its count, a read-only indexer and
 * enumeration over that same list, so a set can be used directly in foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
	[System.Serializable]
	public class dmTutorialSet : System.Collections.Generic.IEnumerable<dmTutorialData>
	{
		public System.Collections.Generic.List<dmTutorialData> tutorials=new System.Collections.Generic.List<dmTutorialData>();
		public int Count{get{return tutorials.Count;}}
		public dmTutorialData this[int index]{get{return tutorials[index];}}
		public System.Collections.Generic.IEnumerator<dmTutorialData> GetEnumerator()
		{
			return tutorials.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return tutorials.GetEnumerator();
		}
	}
}
