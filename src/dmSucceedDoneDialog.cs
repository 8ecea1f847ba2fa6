/*
 * Exposes one button field, GameStartButton, and defines no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class dmSucceedDoneDialog: MonoBehaviour
{
	public Button GameStartButton;
}
