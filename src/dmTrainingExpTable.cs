/*
 * Gives the base training experience an element grants, by rarity. The constructor parses the
 * cached "training_exp" JSON if it exists. GetBaseExp picks one of four RarityTable instances,
 * from the boost flag or the element type, and indexes it by rarity. Each table is read from
 * either a plain array or an object with rarity1..rarity6 fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class dmTrainingExpTable : JsonTool.IJsonConvetable {
  public dmTrainingExpTable()
  {
    string json;
    if( dmParams.LoadFromCache( "training_exp", out json ) )
    {
      Parse( new JSONObject( json ) );
    }
  }

  /// <summary>
  /// 基本訓練経験値獲得量を取得
  /// </summary>
  public int GetBaseExp( dmElementData elem )
  {
    // Boost materials use the boost table whatever their type.
    if( elem.isBoostMaterial ) return boost[elem.rarity];

    RarityTable table = null;
    switch( elem.type )
    {
      case dmElementData.ElementType.Daemon: table = daemon; break;
      // Circle shares the monster table. Types with no table fall through and give 0.
      case dmElementData.ElementType.Circle:
      case dmElementData.ElementType.Monster: table = monster; break;
      case dmElementData.ElementType.Gimmick: table = gimmick; break;
    }
    if( table!=null ) return table[elem.rarity];
    return 0;
  }

  public class RarityTable : JsonTool.IJsonConvetable
  {
    private List<int> items = new List<int>();

    public RarityTable()
    {

    }

    /// <summary>
    /// The index is 1-based by rarity: rarity 1 reads items[0].
    /// </summary>
    public int this[int index] {
      get {
        return items[index-1];
      }
    }

    public bool Parse( JSONObject json )
    {
      // 配列で来る場合
      if( json.IsArray )
      {
        // Array form: elements are taken in order as rarity 1, 2, and so on.
        if( !JsonTool.ParseList( json, ref items ) )
        {
          return false;
        }
      }
      else if( json.IsObject )
      {
        // Object form: six zeros are set first, so an absent rarityN reads as 0. A present field
        // that is not an int fails the parse.
        for( int i=1; i<=6; ++i ) items.Add( 0 );
        // オブジェクトで来る場合
        for( int i=1; i<=6; ++i )
        {
          int val = 0;
          string field = "rarity" + i;
          if( json.HasField( field ) )
          {
            if( !json.GetField( ref val, field ) ) return false;
            items[i-1] = val;
          }
        }
      }
      else
      {
        // 配列ではない
        return false;
      }

      return true;
    }

    /// <summary>
    /// Always writes the object form, with one rarityN field per stored item.
    /// </summary>
    public void Write( JsonTool.Writer writer )
    {
      writer.BeginObject();
      for( int i=0; i<items.Count; ++i )
      {
        string field = "rarity" + (i+1);
        writer.Write( field, items[i] );
      }
      writer.EndObject();
    }
  }

  private RarityTable daemon  = new RarityTable();
  private RarityTable monster = new RarityTable();
  private RarityTable gimmick = new RarityTable();

  private RarityTable boost = new RarityTable();

  public bool Parse( JSONObject json )
  {
    if( json.IsObject && json.HasField( "training_exp" ) )
    {
      json = json["training_exp"];
    }

    // All four tables are required. Each failure logs the reason and returns the result of
    // JsonTool.Log.
    if( !json.IsObject ) return JsonTool.Log( "must be object" );
    if( !json.HasField( "daemon" ) ) return JsonTool.Log( "not found: daemon" );
    if( !json.HasField( "monster" ) ) return JsonTool.Log( "not found: monster" );
    if( !json.HasField( "gimmick" ) ) return JsonTool.Log( "not found: gimmick" );
    if( !json.HasField( "boost" ) ) return JsonTool.Log( "not found: boost" );

    if( !daemon.Parse( json["daemon"] ) ) return JsonTool.Log( "broken: daemon" );
    if( !monster.Parse( json["monster"] ) ) return JsonTool.Log( "broken: monster" );
    if( !gimmick.Parse( json["gimmick"] ) ) return JsonTool.Log( "broken: gimmick" );
    if( !boost.Parse( json["boost"] ) ) return JsonTool.Log( "broken: boost" );

    return true;
  }

  public void Write( JsonTool.Writer writer )
  {
    writer.BeginObject();
    writer.Write<RarityTable>("daemon", daemon);
    writer.Write<RarityTable>("monster", monster);
    writer.Write<RarityTable>("gimmick", gimmick);
    writer.Write<RarityTable>("boost", boost);
    writer.EndObject();
  }
}
