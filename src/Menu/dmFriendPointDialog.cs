/*
 * Shows a friend-point notice. Setup hands over the notice data and a callback, Update fills the
 * dialog on the first frame the data is present, and destroying the object runs the callback. The
 * character portrait comes from the notice's element number, with a fixed fallback character when
 * none is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Menu
{
	public class dmFriendPointDialog : MonoBehaviour
	{

		public Image CharaImage;
		public TextMeshProUGUI CharaNameText;
		public TextMeshProUGUI FriendHelpText;
		public TextMeshProUGUI GuestHelpText;
		public TextMeshProUGUI GetPointText;
		public TextMeshProUGUI NowPointText;

		private Api.MainMenu.dmFriendPointNoticeData data_ = null;
		private System.Action call_ = null;
		private bool initialized_ = false;

		public void Setup(Api.MainMenu.dmFriendPointNoticeData data, System.Action call )
		{
			data_ = data;
			call_ = call;
			// Clearing the flag makes the next Update refill the texts, even if an earlier Setup
			// already did.
			initialized_ = false;
		}

		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			if (!initialized_ && data != null)
			{
				Initialize();
			}
		}

		void OnDestroy()
		{
			if (call_ != null)
			{
				call_();
			}
		}

		void Initialize()
		{
			FriendHelpText.text = data.friendHelp.ToString();
			GuestHelpText.text = data.guestHelp.ToString();
			GetPointText.text = data.present.ToString();
			NowPointText.text = data.current.ToString();

			// Set before the portrait load starts, so later frames do not start the coroutine
			// again.
			initialized_ = true;

			dmElementData edata = null;
			// An elementNo of 0 skips the lookup and goes straight to the fallback name and the
			// ANRI graphic.
			if (data.elementNo != 0)
			{
				edata = dmElementDataSet.Get().Find(data.elementNo);
			}
			if (edata != null)
			{
				CharaNameText.text = edata.name;
				StartCoroutine(LoadImage(edata.graphic_bundle_path("Nor"), edata.graphic_asset_path("Nor")));
			}
			else
			{
				CharaNameText.text = "アンリ";
				StartCoroutine(LoadImage(dmBundleManager.ANRI_GRAPHIC_BUNDLE("Nor"), dmBundleManager.ANRI_GRAPHIC_ASSET("Nor")));
			}
		}

		IEnumerator LoadImage(string bundle, string prefab)
		{
			yield return dmBundleManager.Get().LoadSprite("chara/", bundle, prefab, (sprite, result, message) =>
			{
				if (sprite != null)
				{
					CharaImage.sprite = sprite;
				}
			});
		}

		private Api.MainMenu.dmFriendPointNoticeData data
		{
			get { return data_; }
		}
	}
}
