/*
 * Builds the three store purchase requests on the /buy/googleplay endpoints: Start posts an item
 * and store id, ItemList fetches the catalogue as dmBuyItem entries, and Complete posts the
 * transaction id and receipt and takes the player's new point from the reply. CallApi.Call sends
 * each one, and CallApi.Send passes the reply to Parse only when its status is none of the
 * maintenance, update or fatal codes that Send handles itself. Complete copies the player's point
 * when it is built, so beforePoint and afterPoint can be compared once the call succeeds.
 */
using System.Collections.Generic;

namespace Api
{
	namespace Buy
	{
		public class Complete : ApiBase
		{
			class PostData : JsonTool.IJsonConvetable
			{
				public string itemId;
				public string storeId;
				public string transactionId;
				public string receipt;

				public PostData(string itemId, string storeId, string transactionId, string receipt)
				{
					this.itemId = itemId;
					this.storeId = storeId;
					this.transactionId = transactionId;
					this.receipt = receipt;
				}

				public bool Parse(JSONObject json)
				{
					if (! json.IsObject)
					{
						return JsonTool.Log("must be object");
					}
					if ( !json.GetField(ref storeId, "storeId")) { return JsonTool.Log("storeId"); }
					if ( !json.GetField(ref receipt, "receipt")) { return JsonTool.Log("receipt"); }
					if ( !json.GetField(ref transactionId, "transactionId")) { return JsonTool.Log("transactionId"); }
					// itemId may be absent; it is then set to null, which is the case where Write
					// leaves it out.
					if(json.HasField("itemId"))
					{
						if ( !json.GetField(ref itemId, "itemId") ) { return JsonTool.Log("itemId"); }
					}
					else
					{
						itemId = null;
					}

					return true;
				}

				public void Write(JsonTool.Writer writer)
				{
					writer.BeginObject();
					if ( itemId != null ) { writer.Write("itemid", itemId); }
					writer.Write("storeId", storeId);
					writer.Write("transactionId", transactionId);
					writer.Write("receipt", receipt);
					writer.EndObject();
				}
			}
			/// <summary>
			/// before holds the player's point at construction time, and after holds the point read
			/// by Parse.
			/// </summary>
			dmGamePoint before = new dmGamePoint();
			dmGamePoint after = new dmGamePoint();

			public Complete(string itemId, string storeId, string transactionId, string receipt)
			{
				// The snapshot is taken when the request object is built, not when CallApi sends
				// it, so any point change in between shows up in beforePoint.
				this.before.CopyFrom(dmPlayer.Instance.point);
				SetPostData(new PostData(itemId, storeId, transactionId, receipt));
			}

			override public string endPoint
			{
				get { return "/buy/googleplay/complete"; }
			}

			override public Method method
			{
				get { return Method.Post; }
			}

			public dmGamePoint beforePoint { get { return before; } }
			public dmGamePoint afterPoint { get { return after; } }


			/// <summary>
			/// Fails unless the reply is an object with a parseable point field. Only then is the
			/// player's point replaced, so a failed parse leaves it untouched and sends
			/// CallApi.Send into its error dialogs.
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				if (!json.IsObject)
				{
					return false;
				}

				if (!json.HasField("point"))
				{
					return false;
				}
				if ( !after.Parse(json["point"]) )
				{
					return false;
				}

				dmPlayer.Instance.point = after;

				return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}

	        /// <summary>
	        /// The same message is returned for every status; CallApi's error sequences show it in
	        /// a dialog on the way back to the title scene.
	        /// </summary>
	        public override string GetErrorMessage( Status status )
	        {
	            return "タイトルに戻ります。\nすでに決済済みなのに魔封石が増えない場合は、アプリを再起動してください。";
	        }
		}

		/// <summary>
		/// One purchasable entry of the ItemList reply. Parse needs itemId, storeId, title,
		/// explain, stone and fee, and gives buttonType, icon and enable defaults when they are
		/// missing.
		/// </summary>
		[System.Serializable]
		public class dmBuyItem : JsonTool.IJsonConvetable
		{
			public string itemId;
			public string storeId;
			public enum ButtonType { ButtonA, ButtonB }
			public ButtonType buttonType;
			public string title;
			public string explain;
			public int stone;
			public int fee;
			public dmResourceData icon;
			public bool enable;

			public dmBuyItem()
			{
			}

			/// <summary>
			/// Prefers the store's localized price for storeId. When dmStoreManager has no such
			/// product, it falls back to the server fee with thousands separators after a
			/// backslash, so a fee of 1200 gives \1,200.
			/// </summary>
			public string feeString
			{
				get
				{
					var product = dmStoreManager.Instance.findProduct(storeId);
					if (product != null)
					{
						return product.metadata.localizedPriceString;
					}
					return "\\" + fee.ToString("#,0");
				}
			}

			public override string ToString()
			{
				return string.Format("{0}/{1}/{2}(button:{3},stone:{4},fee:{5})", itemId, storeId, title, buttonType, stone, fee);
			}

			public bool Parse(JSONObject json)
			{
				if (!json.IsObject)
				{
					return JsonTool.Log("must be object");
				}
				if ( !json.GetField(ref itemId, "itemId")) { return JsonTool.Log("itemId"); }
				if ( !json.GetField(ref storeId, "storeId")) { return JsonTool.Log("storeId"); }
				if ( !json.GetField(ref title, "title")) { return JsonTool.Log("title"); }
				if ( !json.GetField(ref explain, "explain")) { return JsonTool.Log("explain"); }
				if ( !json.GetField(ref stone, "stone")) { return JsonTool.Log("stone"); }
				if ( !json.GetField(ref fee, "fee")) { return JsonTool.Log("fee"); }
				// buttonType arrives as an integer cast to the enum, 0 for ButtonA and 1 for
				// ButtonB; when absent it is ButtonA.
				if (json.HasField("buttonType"))
				{
					int type = 0;
					if ( !json.GetField(ref type, "buttonType")) { return JsonTool.Log("buttonType"); }
					buttonType = (ButtonType)type;
				}
				else
				{
					buttonType = 0;
				}
				// prefix and bundle are read only when there is an icon. prefix defaults to
				// itemicon/ and bundle to null, and a field that is present but unreadable fails
				// the whole parse.
				if (json.HasField("icon"))
				{
					string bundle = null;
					string prefix = "itemicon/";
					if (json.HasField("bundle") && !json.GetField(ref bundle, "bundle")) { return JsonTool.Log("bundle"); }
					if (json.HasField("prefix") && !json.GetField(ref prefix, "prefix")) { return JsonTool.Log("prefix"); }
					icon = new dmResourceData();
					if (!icon.Parse(json["icon"], prefix, bundle)) { return JsonTool.Log("icon"); }
				}
				else
				{
					icon = null;
				}
				if (json.HasField("enable"))
				{
					if ( !json.GetField(ref enable, "enable")) { return JsonTool.Log("enable"); }
				}
				else
				{
					enable = false;
				}
				// Regex.Unescape turns escape sequences in the text into characters, for example a
				// backslash followed by n into a line break; null or empty text is skipped.
				if (!string.IsNullOrEmpty(explain))
				{
					explain = System.Text.RegularExpressions.Regex.Unescape(explain);
				}
				return true;
			}

			public void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("itemId", itemId);
				writer.Write("storeId", storeId);
				writer.Write("title", title);
				writer.Write("explain", explain);
				writer.Write("stone", stone);
				writer.Write("fee", fee);
				if (icon != null)
				{
					writer.Write("prefix", icon.prefix);
					writer.Write("bundle", icon.bundle);
					writer.Write("icon", icon.path);
				}
				writer.Write("enable", enable);
				writer.EndObject();
			}
		}

		public class ItemList : ApiBase
		{
			List<dmBuyItem> items_ = new List<dmBuyItem>();

			public ItemList()
			{
			}

			public static ItemList Create()
			{
				return new ItemList();
			}

			override public string endPoint
			{
				get { return "/buy/googleplay/itemlist"; }
			}

			override public Method method
			{
				get { return Method.Get; }
			}

			public IEnumerable<dmBuyItem> items { get { return items_; } }

			public override bool Parse(JSONObject json)
			{
				if (!json.IsObject)
				{
					return false;
				}

				if (!json.HasField("items"))
				{
					return false;
				}

				// Only an object with an items field is accepted; its entries are then parsed into
				// items_ by JsonTool.ParseList.
				return JsonTool.ParseList(json["items"], ref items_);
			}

			public override void Write(JsonTool.Writer writer)
			{
			}
		}

		public class Start : ApiBase
		{
			class PostData : JsonTool.IJsonConvetable
			{
				public string itemId;
				public string storeId;

				public PostData(string itemId, string storeId)
				{
					this.itemId = itemId;
					this.storeId = storeId;
				}

				public bool Parse(JSONObject json)
				{
					if (!json.IsObject) { return false; }
					if (!json.GetField(ref itemId, "itemid")) { return false; }
					if (!json.GetField(ref storeId, "storeId")) { return false; }
					return true;
				}

				public void Write(JsonTool.Writer writer)
				{
					writer.BeginObject();
					writer.Write("itemId", itemId);
					writer.Write("storeId", storeId);
					writer.EndObject();
				}
			}

			public Start(string itemid, string storeId)
			{
				SetPostData(new PostData(itemid, storeId));
			}

			override public string endPoint
			{
				get { return "/buy/googleplay/start"; }
			}

			override public Method method
			{
				get { return Method.Post; }
			}

			/// <summary>
			/// The reply body is not read; success depends only on the checks CallApi.Send makes
			/// before it calls Parse.
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}
		}
	}
}
