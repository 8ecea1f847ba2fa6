/*
 * A name and gender dialog that its caller polls. Start fills it from dmPlayer, installs
 * NameValidator and highlights the current gender. Apply checks the name length and clears
 * running; the caller then reads username and gender and calls Close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class dmScenarioProfileDialog : MonoBehaviour
{
	public TMP_InputField NameInputField;
	public GenderBox Male;
	public GenderBox Female;
	public Button ApplyButton;

	[System.Serializable]
	public class GenderBox
	{
		public Button Button;
		public Sprite OnSprite;
		public Sprite OffSprite;
	}
	/// <summary>
	/// Surrogate halves are rejected by returning 0 and leaving the text unchanged, so characters
	/// outside the Basic Multilingual Plane can't be typed. Any other character is inserted at the
	/// caret, and the caret moves right.
	/// </summary>
	private class NameValidator : TMP_InputValidator
	{
		public override char Validate(ref string text, ref int pos, char ch)
		{
			if(char.IsSurrogate(ch) == false)
			{
				text = text.Insert(pos, ch.ToString());
				pos++;
				return ch;
			}
			return (char)0;
		}
	}

	public string username
	{
		get { return NameInputField.text; }
	}
	public dmPlayer.Gender gender
	{
		get { return gender_; }
	}
	private dmPlayer.Gender gender_;
	/// <summary>
	/// Stays true until Apply passes both length checks; the caller waits on it.
	/// </summary>
	private bool running_ = true;
	public bool running
	{
		get { return running_; }
	}

	private void Start()
	{
		NameInputField.text = dmPlayer.Instance.name;
		NameInputField.characterValidation = TMP_InputField.CharacterValidation.CustomValidator;
		NameInputField.inputValidator = ScriptableObject.CreateInstance<NameValidator>() as TMP_InputValidator;
		SetGender(dmPlayer.Instance.gender);
		Male.Button.onClick.AddListener(OnClickMale);
		Female.Button.onClick.AddListener(OnClickFemale);
		ApplyButton.onClick.AddListener(OnClickApply);
	}

	private void SetGender(dmPlayer.Gender gender)
	{
		GenderBox on = null;
		GenderBox off = null;
		// A gender other than Male or Female changes no sprite but is still stored in gender_.
		switch(gender)
		{
		case dmPlayer.Gender.Male:
			on = Male;
			off = Female;
			break;
		case dmPlayer.Gender.Female:
			on = Female;
			off = Male;
			break;
		}
		if(on != null)
		{
			on.Button.GetComponent<Image>().sprite = on.OnSprite;
		}
		if(off != null)
		{
			off.Button.GetComponent<Image>().sprite = off.OffSprite;
		}

		gender_ = gender;
	}

	private void OnClickMale()
	{
		SetGender(dmPlayer.Gender.Male);
	}
	private void OnClickFemale()
	{
		SetGender(dmPlayer.Gender.Female);
	}
	// 次へを押しちゃった
	private void OnClickApply()
	{
		if(NameInputField.text.Length == 0)
		{
			dmConfirmDialog.Create("魔王名を入力してください", true);
			return;
		}
		// Length counts UTF-16 characters, so 19 is accepted and 20 is rejected.
		if(NameInputField.text.Length >= 20)
		{
			dmConfirmDialog.Create("魔王名が長すぎます", true);
			return;
		}
		running_ = false;
	}
	// 自身のアニメーションを経由して破棄する
	public void Close()
	{
		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			// The delay lets the close animation play before removal.
			GameObject.Destroy(gameObject, 0.3f);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
}
