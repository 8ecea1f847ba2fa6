/*
 * Edits a deck name in a panel that callers poll. SetDeckName shows the panel with its controls
 * disabled, and the next Update fills the input once deckName is non-null. OnCommit and OnCancel
 * both set commit and hide the panel; a null deckName marks a cancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Party
{
	public class dmEditDeckNameDialog : MonoBehaviour
	{
		public TMP_InputField InputField;
		public Button OkButton;
		public Button CancelButton;

		[NonSerialized]
		public bool commit;
		[NonSerialized]
		public string deckName;
		private bool initialized_;

		public void SetDeckName(string name)
		{
			this.deckName = name;
			this.commit = false;
			this.initialized_ = false;
			this.SetInteractive(false);
			this.gameObject.SetActive(true);
		}

		private void Update()
		{
			// Runs once per SetDeckName, because initialized_ stays true until the next
			// SetDeckName resets it.
			if (!this.initialized_ && this.deckName != null)
			{
				this.Initialize();
			}
		}

		private void Initialize()
		{
			this.InputField.text = this.deckName;
			this.InputField.characterValidation = TMP_InputField.CharacterValidation.CustomValidator;
			this.InputField.inputValidator = new NameValidator();
			this.SetInteractive(true);
			this.initialized_ = true;
		}

		private class NameValidator : TMP_InputValidator
		{
			public override char Validate(ref string text, ref int pos, char ch)
			{
				// Rejects surrogate characters, so characters outside the Basic Multilingual
				// Plane, such as most emoji, cannot be typed; returning 0 leaves the text
				// unchanged.
				if (char.IsSurrogate(ch))
				{
					return (char)0;
				}

				// The validator must insert an accepted character and advance the caret itself.
				text = text.Insert(pos, ch.ToString());
				pos++;
				return ch;
			}
		}

		private void SetInteractive(bool value)
		{
			this.InputField.interactable = value;
			this.OkButton.interactable = value;
			this.CancelButton.interactable = value;
		}

		public void OnCommit()
		{
			this.commit = true;
			this.deckName = this.InputField.text;
			this.InputField.text = string.Empty;
			this.gameObject.SetActive(false);
		}

		public void OnCancel()
		{
			// commit is true on cancel as well, so callers tell the two outcomes apart by deckName
			// being null.
			this.commit = true;
			this.deckName = null;
			this.InputField.text = string.Empty;
			this.gameObject.SetActive(false);
		}
	}
}
