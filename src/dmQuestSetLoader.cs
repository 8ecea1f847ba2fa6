/*
 * Keeps its object alive across scene loads while dmQuestDataSet loads, then destroys that object
 * when the load finishes.
 */
using System.Collections;
using UnityEngine;

public class dmQuestSetLoader : MonoBehaviour
{
	void Start()
	{
		DontDestroyOnLoad(gameObject);
		StartCoroutine(this.LoadAsync());
	}

	IEnumerator LoadAsync()
	{
		yield return dmQuestDataSet.Instance.Load();
		Destroy(gameObject);
	}
}
