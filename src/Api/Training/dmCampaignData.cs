#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

using System;
using UnityEngine;

namespace Api.Training
{
	[System.Serializable]
	public class dmCampaignData : JsonTool.IJsonConvetable
	{
		[SerializeField]
		private string title;
		[SerializeField]
		private Vector3 pos;
		[SerializeField]
		private string bundle;
		[SerializeField]
		private string path;
		[SerializeField]
		private string url;

		public dmCampaignData ()
		{
			
		}

		public string Title {
			get {
				return title;
			}
		}

		public Vector3 Pos {
			get {
				return pos;
			}
		}

		public string Bundle {
			get {
				return bundle;
			}
		}

		public string Path {
			get {
				return path;
			}
		}

		public string Url {
			get {
				return url;
			}
		}

		public bool Parse (JSONObject json)
		{
			if (!json.IsObject) {
				return JsonTool.Log ("must be object");
			}

			if (!json.GetField (ref title, "title", null)) {
				return JsonTool.Log ("title");
			}
			if (!json.GetField (ref bundle, "bundle", null)) {
				bundle = null;
			}
			if (!json.GetField (ref path, "path", null)) {
				path = null;
			}
			if (!json.GetField (ref url, "url", null)) {
				url = null;
			}

			if (json.HasField ("pos")) {
				float x = 0f, y = 0f;
				JSONObject array = json["pos"];
				if(array.IsArray)
				{
					if(array.list.Count < 2)
					{
						return JsonTool.Log("pos must be two element");
					}
					if(!array.list[0].IsNumber)
					{
						return JsonTool.Log("pos[0] must be number");
					}
					if(!array.list[1].IsNumber)
					{
						return JsonTool.Log("pos[1] must be number");
					}

					x = array.list[0].n;
					y = array.list[1].n;
					pos = new Vector3(x, y, 0);
				}
				else if (array.IsNull) {
					pos = Vector3.zero;
				}
				else
				{
					return JsonTool.Log("pos broken");
				}
			} else {
				pos = Vector3.zero;
			}
	        
			if (String.IsNullOrEmpty (bundle)) {
				bundle = null;
			}
			if (String.IsNullOrEmpty (path)) {
				path = null;
			}
			if (String.IsNullOrEmpty (url)) {
				url = null;
			}
				
			return true;
		}

		/// <summary>
		/// jsonに書き出す
		/// </summary>
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("title", this.Title);
			if (bundle != null) {
				writer.Write ("bundle", bundle);
			}
			if (path != null) {
				writer.Write ("path", path);
			}
			if (url != null) {
				writer.Write ("url", url);
			}
			if (pos != Vector3.zero) {
				writer.Write ("pos");
				writer.BeginArray ();
				writer.Write (pos.x);
				writer.Write (pos.y);
				writer.EndArray ();
			}
			writer.EndObject();
		}
	}
}
