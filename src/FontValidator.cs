/*
 * Limits input to characters that appear in a text asset's text. When attached to a TMP input
 * field it rejects any other typed character and records the rejection until ResetValid is called.
 */
using UnityEngine;

public class FontValidator : MonoBehaviour
{
	public TextAsset fontsTextAsset;
	public bool autoAttach = true;

	bool valid_ = true;

	void Start()
	{
		var input = GetComponent<TMPro.TMP_InputField>();
		if( input != null && autoAttach ) {
			input.onValidateInput = TMProOnValidateInput;
		}
	}

	char TMProOnValidateInput(string text, int charIndex, char addedChar)
	{
		var valid = ValidateChar(addedChar);
		if( valid ) {
			return addedChar;
		}
		// Returning the null character makes the input field drop the character. The sticky flag
		// lets callers notice afterwards that something was dropped.
		valid_ = false;
		return '\0';
	}

	public bool isValid { get { return valid_; } }

	public void ResetValid()
	{
		valid_ = true;
	}

	public bool ValidateString(string str)
	{
		for( int i = 0; i < str.Length; ++i ) {
			if( ValidateChar(str[i]) == false ) {
				return false;
			}
		}
		return true;
	}

	public bool ValidateChar(char ch)
	{
		// Each call searches the whole asset text, and an empty string passes ValidateString
		// trivially.
		return this.fontsTextAsset.text.IndexOf(ch) >= 0;
	}
}
