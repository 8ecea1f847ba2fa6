/*
 * Describes an asset-bundle resource as a prefix, a bundle name and an asset path, parses it from
 * JSON in two forms, and loads it as a coroutine through dmBundleManager. A loaded GameObject is
 * kept in prefab, which Load and Load<T> return at once on later calls and ClearObject drops
 * together with its bundle. LoadSprite and LoadImage build on Load<T> to turn a Texture2D into a
 * Sprite. Equality, hashing and Compare use only prefix, bundle and path, and dmResourcePath
 * builds an instance from one file path.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class dmResourceData : IEquatable<dmResourceData>,JsonTool.IJsonConvetable
{
	public dmResourceData()
	{
	}
	public dmResourceData(dmResourceData other)
	{
		this.prefix = other.prefix;
		this.bundle = other.bundle;
		this.path = other.path;
		this.prefab = other.prefab;
	}
	public dmResourceData(string prefix, string bundle, string path)
	{
		this.prefix = prefix;
		this.bundle = bundle;
		this.path = path;
		this.prefab = null;
	}

	/// <summary>
	/// Accepts only a JSON object or a non-empty string, the two forms the three-argument Parse
	/// understands.
	/// </summary>
	public static bool IsValidResourceJson(JSONObject json)
	{
		if (json == null) return false;
		if (json.IsNull) return false;
		if (json.IsString && string.IsNullOrEmpty(json.str)) return false;
		if (! json.IsObject && ! json.IsString) return false;
		return true;
	}

	public string fullpath
	{
		get
		{
			// Example: prefix "chara/", bundle "icon01.bundle" and path "Icon01" give
			// "chara/icon01.bundle/Icon01".
			return (prefix + bundle + "/" + path);
		}
	}

	public bool Parse(JSONObject json, string base_prefix, string base_bundle = null)
	{
		prefab = null;
		if (json.IsObject)
		{
			if (! json.GetField(ref path, "path"))
				return JsonTool.Log("path:"+json.ToString(), false);

			// With no bundle given, it is derived from the path: path "Icon01" gives bundle
			// "icon01.bundle".
			if (string.IsNullOrEmpty(base_bundle))
				base_bundle = path.ToLower() + ".bundle";

			json.GetField(out prefix, "prefix", base_prefix);
			json.GetField(out bundle, "bundle", base_bundle);

			// Empty values in the JSON fall back to the defaults, the same as missing ones.
			if (string.IsNullOrEmpty(prefix))
				prefix = base_prefix;
			if (string.IsNullOrEmpty(bundle))
				bundle = base_bundle;
		}
		else if (json.IsString)
		{
			if (string.IsNullOrEmpty(base_bundle))
				base_bundle = json.str.ToLower() + ".bundle";

			prefix = base_prefix;
			bundle = base_bundle;
			path = json.str;
		}
		else
		{
			return false;
		}

		if (string.IsNullOrEmpty(bundle))
			return JsonTool.Log("bundle:"+json.ToString(), false);
		if (string.IsNullOrEmpty(prefix))
			return JsonTool.Log("prefix:"+json.ToString(), false);

		return true;
	}

	/// <summary>
	/// Unlike the three-argument form, a missing bundle becomes the lowercased path with no
	/// ".bundle" suffix, and a missing prefix becomes the empty string.
	/// </summary>
	public bool Parse(JSONObject json)
	{
		if (! json.IsObject)
			return JsonTool.Log("resource not object", false);

		if (! json.GetField(ref bundle, "bundle"))
			bundle = null;

		if (! json.GetField(ref path, "path"))
			path = null;
	
		if (json.HasField("prefix"))
		{
			if (! json.GetField(ref prefix, "prefix"))
				return JsonTool.Log("prefix:"+json.ToString(), false);
		}
		else
			prefix = string.Empty;

		if (string.IsNullOrEmpty(path))
			return JsonTool.Log("path:"+json.ToString(), false);
		if (string.IsNullOrEmpty(bundle))
			bundle = path.ToLower();

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		WriteBody(writer);
		writer.EndObject();
	}

	public void WriteBody(JsonTool.Writer writer)
	{
		// An empty prefix is left out, and the one-argument Parse reads it back as the empty
		// string.
		if (prefix != string.Empty)
			writer.Write("prefix", prefix);
		writer.Write("bundle", bundle);
		writer.Write("path", path);
	}

	public override string ToString ()
	{
		return "dmResourceData:" + prefix + bundle + "/" + path;
	}
	
	public virtual IEnumerator Load()
	{
		if (prefab != null)
			yield break;

		AssetBundle assetbundle = null;
		bool res = false;
       	// The callback's third argument is the bundle and its fourth is the success flag. On
       	// failure prefab stays null.
       	yield return dmBundleManager.Get().LoadBundle(prefix, bundle, (p,n,b,r,m) =>
		{
			assetbundle = b;
			res = r;
		});
		if (! res || assetbundle == null)
			yield break;
		
		Debug.Log("LoadBundle Done:"+prefix+bundle);
			
		// Loads by the full path, whereas Load<T> loads by the last path segment only.
		var async = assetbundle.LoadAssetAsync<GameObject>(path);

		while (! async.isDone)
			yield return null;

		Debug.Log("LoadAsset Done:"+prefix+bundle+"@"+path);
			
		prefab = async.asset as GameObject;
	}

	public virtual void ClearObject()
	{
		prefab = null;
		dmBundleManager.Get().ClearBundle(prefix, bundle);
	}

	public IEnumerator Load<T>(Action<T,bool,string> call=null) where T : UnityEngine.Object
	{
		if (prefab != null)
		{
			var obj = prefab as T;
			if (call != null)
				call(obj, (obj != null), null);
			yield break;
		}

		yield return dmBundleManager.Get().LoadBundle(prefix, bundle, null);
		AssetBundle assetbundle = dmBundleManager.Get().GetBundle(prefix, bundle);
		if (assetbundle == null)
		{
			if (call != null)
				call(null, false, string.Empty);
			yield break;
		}
		
		// Only the part after the last slash names the asset: "ui/icon/foo" loads "foo".
		var pos = path.LastIndexOf ('/');
		var shortpath = path;
		if (pos >= 0)
			shortpath = path.Substring(pos+1);
			
		var async = assetbundle.LoadAssetAsync<T>(shortpath);

		while (! async.isDone)
			yield return null;
		
		// Only a GameObject result is cached. For a Texture2D, prefab stays null, so the next call
		// loads from the bundle again.
		prefab = async.asset as GameObject;
		
		if (call != null)
			call(async.asset as T, true, null);
	}

	public IEnumerator LoadSprite(Action<Sprite,bool,string> call)
	{
		yield return Load<Texture2D>((t,r,m) =>
		{
			if (t != null)
			{
				if (call != null)
					call(Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f,0.5f)), r, m);	
			}
			else if (call != null)
				call(null, r, m);
		});
	}
		
	public IEnumerator LoadImage(UnityEngine.UI.Image image, Action<bool> call=null)
	{
		yield return Load<Texture2D>((t,r,m) =>
		{
			// The callback runs before the sprite is assigned to the image.
			if (call != null)
				call(t != null);
			
			if (t != null && image != null)
			{
				image.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f,0.5f));	
			}
		});
	}
	
	public static int Compare(dmResourceData r1, dmResourceData r2)
	{
		// Null sorts after any instance. Otherwise the order is by prefix, then bundle, then path.
		if (r1 == null && r2 == null)
			return 0;
		if (r1 == null)
			return 1;
		if (r2 == null)
			return -1;

		int res = r1.prefix.CompareTo(r2.prefix);
		if (res != 0)
			return res;

		res = r1.bundle.CompareTo(r2.bundle);
		if (res != 0)
			return res;

		return r1.path.CompareTo(r2.path);
	}
	
	public bool Equals(dmResourceData other)
	{
		if (other == null)
			return false;
		if (this.prefix != other.prefix)
			return false;
		if (this.bundle != other.bundle)
			return false;
		if (this.path != other.path)
			return false;
		return true;
	}

	public override bool Equals(System.Object obj)
	{
		var d = obj as dmResourceData;
		if (d == null)
			return false;
		if (this.prefix != d.prefix)
			return false;
		if (this.bundle != d.bundle)
			return false;
		if (this.path != d.path)
			return false;
		return true;
	}

	public override int GetHashCode()
	{
		// Equal objects share prefix, bundle and path, so their fullpath strings and hashes match.
		return this.fullpath.GetHashCode();
	}

	public string prefix;
	public string bundle;
	public string path;

	[System.NonSerialized]
	public UnityEngine.GameObject prefab = null;
}

public class dmResourcePath
{
	public static dmResourceData Parse(string path, string prefix_base="")
	{
		// Example: "ui/icons/Foo.png" gives asset path "Foo.png" and bundle "foo.bundle".
		var file = System.IO.Path.GetFileName (path);
		var bundle = System.IO.Path.GetFileNameWithoutExtension (path);
		var prefix = System.IO.Path.GetDirectoryName (path);
		// With no directory part the base prefix is used, and a trailing slash is added to any
		// non-empty prefix, so base "res" becomes "res/".
		if (prefix == null || prefix.Length == 0)
			prefix = prefix_base;
		if (prefix.Length > 0 && prefix[prefix.Length-1] != '/')
			prefix += "/";
		return new dmResourceData (prefix, bundle.ToLower()+".bundle", file);
	}
}
