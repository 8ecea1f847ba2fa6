/*
 * Defines a serializable table with string keys and string values, built from TableBase and
 * KeyAndValue, and a ScriptableObject asset that stores one in data.
 */
#define DISABLE_LOGGER

using System;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

namespace Serialize {
	/*
	 *	StringTable.csを、作成。
	 * 
	 */
	[System.Serializable]
	public class StringTableObject : ScriptableObject {
		public StringTable data;

	}

	[System.Serializable]
	public class StringTable
		: TableBase<string, string, StringPair> {
	}

	[System.Serializable]
	public class StringPair
		: KeyAndValue<string, string> {
	}
}
