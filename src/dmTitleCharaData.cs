/*
 * Holds the title-screen character resources. Load only requests "/title_charas.json" through
 * dmLoadSpec and does not fill charas. Parse reads an array of {bundle, path} objects, optionally
 * wrapped in a "title_charas" field. Write emits the list back out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class dmTitleCharaData : JsonTool.IJsonConvetable
{
  public List<dmResourceData> charas = new List<dmResourceData>(); // キャラ
  public const string Path = "/spec/title_charas";

  public static IEnumerator Load()
  {
    Debug.Log( "LoadTitleChara at " + Time.realtimeSinceStartup );

    dmLoadSpec loader = new dmLoadSpec( "/title_charas.json" );
    yield return loader.Load();
  }

  public bool Parse( JSONObject json )
  {
    if( json.IsObject && json.HasField("title_charas") )
    {
      json = json["title_charas"];
    }

    if( !json.IsArray ) return false;

    foreach( JSONObject j in json.list )
    {
      string bundle = null;
      string path = null;
      // A bad entry fails the whole parse, but entries added before it stay in charas.
      if( !j.IsObject ) return false;
      if( !j.GetField( ref bundle, "bundle" ) ) return false;      
      if( !j.GetField( ref path, "path" ) ) return false;      
      // Empty strings become null before the resource is built under the "chara/" prefix.
      if(string.IsNullOrEmpty(bundle)) bundle = null;
      if(string.IsNullOrEmpty(path)) path = null;
      charas.Add( new dmResourceData( "chara/", bundle, path ) );
    }

    return true;
  }

  public void Write( JsonTool.Writer writer )
  {
    writer.Write( charas );
  }

}
