/*
 * Asset holding the names of characters whose portraits Utage should not gray out.
 */
using System.Collections.Generic;
using UnityEngine;

public class dmScenarioNoGrayoutCharacters : ScriptableObject
{
	public List<string> noGrayoutCharacters;
}
