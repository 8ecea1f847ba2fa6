/*
 * Describes a trigger as a list of Cond entries joined by one Op. It is parsed from and written to
 * JSON, compared by value, and rendered as Japanese text. Each Cond names a dmTrigger, the genre
 * it applies to, a Limit comparison against threshold, and an optional option string whose integer
 * reading is optnum. ToString builds text from dmTriggerHelper's wording. explain prefers text
 * supplied in the JSON, and GetFormattedExplain fills placeholders with each condition's
 * threshold.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class dmTriggerData : JsonTool.IJsonConvetable, ICloneable
{
  public enum Genre {
    All, Side, Element, Personality, Character, CharaElement, CharaPersonal, ElementPersonal
  }
  public enum Limit {
    Less, Greater, LessThan, GreaterThan, Equal, Increase, Decrease
  }
  public enum Op {
    And, Or, Null
  }
  // 陣営（dmQuestChara.side と同じ番号）
  public enum Side {
    None, Player, Enemy
  }
  /// <summary>
  /// A single condition: condId compared against threshold by limit, within genre, with
  /// option/optnum narrowing the target.
  /// </summary>
  public class Cond : JsonTool.IJsonConvetable, ICloneable {
    public dmTrigger condId = dmTrigger.UseMana;
    public Genre genre;
    public Limit limit = Limit.Equal;
    public int threshold;
    public string option;
    public int optnum;

    public Cond()
    {

    }

    public Cond(dmTrigger condId, Genre genre, Limit limit, int threshold, string option=null)
    {
      this.condId = condId;
      this.genre = genre;
      this.limit = limit;
      this.threshold = threshold;
      this.option = option;
      // A non-numeric option leaves optnum at 0, since TryParse writes 0 on failure.
      if( option == null ) optnum = 0;
      else int.TryParse( option, out optnum );
    }
    /////////////////////////////////////////////////////////////
    public override bool Equals( object obj )
    {
      // Compares every field except optnum. Two null options match, while a null and a non-null
      // option never do.
      if( obj == null || GetType() != obj.GetType() ) return false;
      Cond c = (Cond)obj;
      if( condId != c.condId ) return false;
      if( genre != c.genre ) return false;
      if( limit != c.limit ) return false;
      if( threshold != c.threshold ) return false;
      if( option != null ) { if( !option.Equals( c.option ) ) return false; }
      if( c.option != null ) { if( !c.option.Equals( option ) ) return false; }
      return true;
    }

    public bool Equals( Cond other )
    {
      if( (object)other == null ) return false;
      if( condId != other.condId ) return false;
      if( genre != other.genre ) return false;
      if( limit != other.limit ) return false;
      if( threshold != other.threshold ) return false;
      if( option != null ) { if( !option.Equals( other.option ) ) return false; }
      if( other.option != null ) { if( !other.option.Equals( option ) ) return false; }
      return true;
    }

    /// <summary>
    /// Hashes only condId. This stays consistent with Equals, because equal conditions always share
    /// condId.
    /// </summary>
    public override int GetHashCode()
    {
      return condId.GetHashCode();
    }
    /////////////////////////////////////////////////////////////
    public override string ToString()
    {
      bool hasLimit;
      bool showTotal;
      string limitStr;
      string limitStr2;
      float scale;
      bool showOptionNum;
      // Returns the condition's wording plus flags and fragments that steer the layout below.
      string condIdStr = dmTriggerHelper.TranslateJapanease( condId, out hasLimit, out showTotal, out limitStr, out limitStr2, out scale, out showOptionNum );

      StringBuilder sb = new StringBuilder();
      // When the wording carries no limit of its own, a target prefix chosen by genre comes first.
      if( !hasLimit )
      {
        switch( genre )
        {
          case Genre.All:
            if( condId == dmTrigger.SummonOnlyPersonality ||
                condId == dmTrigger.SummonNoPersonality )
            {
              sb.Append( option );
            }           
            break;
          case Genre.CharaElement:          
            {
              // For CharaElement, optnum is an element id looked up for its name.
              dmElementData elemData = dmElementDataSet.Get().Find( optnum );
              sb.Append( elemData.name );
              sb.Append( "に対して" );
            }
            break;
          case Genre.CharaPersonal:
            sb.Append( "特性" );
            sb.Append( option );
            sb.Append( "に対して" );
            break;
          case Genre.Element:
            sb.Append( "種族全体の" );
            break;
          case Genre.Personality:
            sb.Append( "特性" );
            sb.Append( option );
            sb.Append( "に対して" );
            break;
          case Genre.Side:
          {
            // optnum follows Side numbering: 1 gives the allied-side text, any larger value the
            // enemy-side text, and 0 or less the generic side text.
            if( optnum>0 )
            {
              if( optnum == 1 )
              {
                sb.Append( "味方全体の" );
              }
              else
              {
                sb.Append( "敵全体の" );
              }
            }
            else
            {
              sb.Append( "陣営の" );
            }
          }
            break;
        }
      }
      // With showOptionNum the condition name goes after the number instead of before it.
      if( !showOptionNum )
      {
        sb.Append( condIdStr );
        if( !showTotal )
        {
          sb.Append( "が" );
        }
      }
      if( !showTotal )
      {
        // Scaled, then truncated toward zero: threshold 50 with scale 0.1 gives 5.
        int value = (int)( threshold * scale );
        switch( limit )
        {
          case Limit.Equal:
            sb.Append( limitStr );
            sb.Append( value );
            sb.Append( limitStr2 );
            break;
          // Greater is strict but is shown inclusively: threshold 3 reads as 4 or more. Less
          // likewise shows value - 1. Increase and Decrease add no comparison text.
          case Limit.Greater:
            sb.Append( limitStr );
            sb.Append( value + 1 );
            sb.Append( limitStr2 );
            sb.Append( "以上" );
            break;
          case Limit.GreaterThan:
            sb.Append( limitStr );
            sb.Append( value );
            sb.Append( limitStr2 );
            sb.Append( "以上" );
            break;
          case Limit.Less:
            sb.Append( limitStr );
            sb.Append( value - 1 );
            sb.Append( limitStr2 );
            sb.Append( "以下" );
            break;
          case Limit.LessThan:
            sb.Append( limitStr );
            sb.Append( value );
            sb.Append( limitStr2 );
            sb.Append( "以下" );
            break;
        }
        if( showOptionNum )
        {
          sb.Append( condIdStr );
        }
      }
      return sb.ToString();
    }

    public bool Parse( JSONObject json )
    {
      if( !json.IsObject )
      {
        return JsonTool.Log( "must be object" );
      }

      if( !json.HasField( "condId" ) )
      {
        return JsonTool.Log( "must be has condId" );
      }

      if( !json.HasField( "limit" ) )
      {
        return JsonTool.Log( "must be has limit" );
      }

      if( !json.HasField( "threshold" ) )
      {
        return JsonTool.Log( "must be has threshold" );
      }

      // condId may arrive as its numeric enum value or as its name.
      if( json["condId"].IsNumber ) {
        condId = (dmTrigger)(int)json["condId"].i;
      }
      else if( !JsonTool.TryParse<dmTrigger>( json["condId"], ref condId ) ) {
        return JsonTool.Log( "condid:" + json );        
      }

      if( !JsonTool.TryParse<Limit>( json["limit"], ref limit ) ) {
        return JsonTool.Log( "limit:" + json );
      }

      if( !json["threshold"].IsNumber ) {
        return JsonTool.Log( "threshold:" + json );
      }
      threshold = (int)json["threshold"].i;

      option = null;
      optnum = 0;
      // A string option is kept as is. A number is turned into text through float.ToString, so 3
      // becomes "3". Any other type, and an empty string, become null.
      if( json.HasField( "option" ) )
      {
        if( json["option"].IsString ) option = json["option"].str;
        else if( json["option"].IsNumber ) option = json["option"].f.ToString();
        else option = string.Empty;
        if( option.Length==0 ) option = null;
      }
      else
      {
        option = null;
      }

      // An explicit optnum wins; otherwise it is derived from option, falling to 0 when option is
      // absent or not an integer.
      if( json.HasField( "optnum" ) )
      {
        if( !json.GetField( ref optnum, "optnum" ) ) return JsonTool.Log( "optnum:" + json );
      }
      else if( option == null )
      {
        optnum = 0;
      }
      else
      {
        int.TryParse( option, out optnum );
      }

      // geneはオプション指定
      if( json.HasField( "genre" ) )
      {
        if( !JsonTool.TryParse( json["genre"], ref genre ) ) return JsonTool.Log( "genre:" + json );
      }
      else
      {
        // Without a genre field, the genre is the part after the last '_' in the condId name. A
        // name ending "_Element" gives Genre.Element, a suffix that is no Genre fails the parse,
        // and a name with no '_' gives All.
        string condstr = condId.ToString(); // 文字列に変換
        int index = condstr.LastIndexOf('_'); // 右から区切子探す
        if( index>=0 )
        {
          string genrestr = condstr.Substring( index+1 );
          try {
            genre = (Genre)System.Enum.Parse( typeof(Genre), genrestr ); 
          }catch( System.ArgumentException ) {
            return JsonTool.Log( "genrestr can not parse:" + genrestr );
          }
        }
        else
        {
          genre = Genre.All; // ないならAll設定
        }
      }

      // 一部の条件のみ強制変更するという...HPRatioがGenre.Chracterでないとおかしくなるから強制
      if( condId == dmTrigger.HpRatio )
      {
        genre = Genre.Character;
      }

      return true;
    }

    /// <summary>
    /// optnum and explain are not written. After a round trip, optnum is derived from option again
    /// and explain falls back to ToString.
    /// </summary>
    public void Write( JsonTool.Writer writer )
    {
      writer.BeginObject();
      writer.Write<dmTrigger>( "condId", condId );
      writer.Write<string>( "genre", genre.ToString() );
      writer.Write<string>( "limit", limit.ToString() );
      writer.Write<int>( "threshold", threshold );
      writer.Write<string>( "option", option );
      writer.EndObject();
    }

    public object Clone()
    {
      // Goes through the constructor, which derives optnum from option again, so a separately
      // parsed optnum is not carried over.
      return new Cond( condId, genre, limit, threshold, option );
    }
  }


  /// <summary>
  /// Text taken from the JSON "explain" field; while null, explain shows ToString instead.
  /// </summary>
  private string explain_;
  public List<Cond> conds = new List<Cond>();
  public Op op = Op.Or;

  public dmTriggerData()
  {
  }	
  /// <summary>
  /// The list is kept by reference, not copied.
  /// </summary>
  public dmTriggerData(List<Cond> conds, Op op) {
    this.conds = conds;
    this.op = op;
  }
  public dmTriggerData(Cond cond) {
    conds.Add( cond );
    op = Op.Or;
  }
  public dmTriggerData(dmTrigger condId, Genre genre, Limit limit, int value) {
    conds.Add( new Cond( condId, genre, limit, value ) );
    op = Op.Or;
  }
  public static string OpToJapanease( Op op )
  {
    switch( op )
    {
      case Op.And: return "かつ";
      case Op.Or: return "または";
    }
    return string.Empty;
  }
  public string explain
  {
    get{ return explain_ == null ? ToString() : explain_; }
  }
  public string formattedExplain
  {
    get{ return GetFormattedExplain( this ); }
  }

  /////////////////////////////////////////////////////////////
  public override bool Equals( object obj )
  {
    if( obj == null || GetType() != obj.GetType() ) return false;
    dmTriggerData c = (dmTriggerData)obj;
    // SequenceEqual uses Cond.Equals pairwise, so the same conditions in a different order are
    // unequal.
    if( !conds.SequenceEqual( c.conds ) ) return false;
    if( !op.Equals( c.op ) ) return false;
    return true;
  }

  public bool Equals( dmTriggerData other )
  {
    if( (object)other == null ) return false;
    if( !conds.SequenceEqual( other.conds ) ) return false;
    if( !op.Equals( other.op ) ) return false;
    return true;
  }

  /// <summary>
  /// The count is a valid hash, since lists that are SequenceEqual always have the same count.
  /// </summary>
  public override int GetHashCode()
  {
    return conds.Count;
  }
  /////////////////////////////////////////////////////////////

  public override string ToString()
  {
    StringBuilder sb = new StringBuilder();
    bool first = true;
    foreach( Cond cond in conds )
    {
      if( first ) first = false;
      else sb.Append( OpToJapanease( op ) );
      sb.Append( cond.ToString() );
    }
    // With no conditions, Or is described as always holding and any other op as never holding.
    if( first ) 
    {
      sb.Append( op==Op.Or ? "常に成立" : "常に不成立" );
    }
    return sb.ToString();
  }

  /// <summary>
  /// An empty list with Or reads as success; with And, as failure.
  /// </summary>
  public void Reset( bool success = false )
  {
    conds.Clear();
    op = success ? Op.Or : Op.And;
  }

  public bool Parse( JSONObject json )
  {
    Reset( false );

    if( json.IsNull ) return JsonTool.Log( "dmTriggerData is null" );
    if( !json.IsObject ) return JsonTool.Log( "dmTriggerData is not object" );
    if( !json.HasField( "conds" ) ) return JsonTool.Log( "dmTriggerData no conds column" );
    if( !json.HasField( "op" ) ) return JsonTool.Log( "dmTriggerData is no op column" );

    // A missing, non-string or empty op becomes Op.Null, for which OpToJapanease gives an empty
    // joiner.
    if( json["op"].IsString && !string.IsNullOrEmpty(json["op"].str) )
    {
      if( !JsonTool.TryParse< Op >( json["op"], ref op ) ) return JsonTool.Log( "dmTriggerData op load failed" );
    }
    else
    {
      op = Op.Null;
    }

    JSONObject condlist = json["conds"];

    // A null conds value leaves the list empty. Or and And keep their op, and Op.Null is left
    // unchanged.
    if( condlist.IsNull ) {
      switch( op )
      {
        case Op.Or: Reset( true ); break;
        case Op.And: Reset( false ); break;
      }
    }
    else if( condlist.IsArray ) {
      foreach( JSONObject elem in condlist.list )
      {
        Cond cond = new Cond();
        if( !cond.Parse( elem ) ) return JsonTool.Log( "dmTriggerData Cond Parse Failed" );
        conds.Add( cond );
      }
    }
    else {
      return JsonTool.Log( "conds is not array:" + json.ToString() );
    }

    if( json.HasField( "explain" ) )
    {
      if( !json.GetField( ref explain_, "explain" ) ) return JsonTool.Log( "explain" );
    }
    else
    {
      explain_ = null;
    }

    return true;
  }

  public void Write( JsonTool.Writer writer )
  {
    writer.BeginObject();
    writer.Write<List<Cond>>("conds", conds);
    writer.Write<string>("op", op.ToString());
    writer.EndObject();
  }

  public object Clone()
  {
    // Conditions are deep-copied. explain_ is not, so the clone's explain falls back to ToString.
    dmTriggerData clone = new dmTriggerData();
    foreach( Cond t in conds )
    {
      clone.conds.Add( (Cond)t.Clone() );
    }
    clone.op = op;
    return clone;
  }

  /// <summary>
  /// $vN$ and $nN$ become the threshold of the Nth condition (1-based). $rN$ becomes that threshold
  /// plus "%", and $tN$ becomes the threshold read as seconds and formatted by TimeFormatter. The
  /// unnumbered forms refer to the first condition. Example: a first threshold of 30 turns "$r1$"
  /// and "$r$" into "30%".
  /// </summary>
  public static string GetFormattedExplain( dmTriggerData trigger, string baseExplain = null )
  {
    var explain = ( baseExplain == null ? trigger.explain : baseExplain );
    if( trigger.conds != null )
    {
      var n = trigger.conds.Count;
      for( int i = 0; i < n; ++i ){
        string rate = trigger.conds[i].threshold.ToString() + "%";
        string sec = TimeFormatter.RemainTimeSecond( TimeSpan.FromSeconds( trigger.conds[i].threshold ) );
        // The closing '$' keeps "$v1$" from matching inside "$v10$" when there are ten or more
        // conditions.
        explain = explain.Replace( "$v" + ( i + 1 ) + "$", trigger.conds[i].threshold.ToString() );
        explain = explain.Replace( "$n" + ( i + 1 ) + "$", trigger.conds[i].threshold.ToString() );
        explain = explain.Replace( "$r" + ( i + 1 ) + "$", rate );
        explain = explain.Replace( "$t" + ( i + 1 ) + "$", sec );
        if( i == 0 ){
          explain = explain.Replace( "$v$", trigger.conds[i].threshold.ToString() );
          explain = explain.Replace( "$n$", trigger.conds[i].threshold.ToString() );
          explain = explain.Replace( "$r$", rate );
          explain = explain.Replace( "$t$", sec );
        }
      }
    }

    return explain;
  }
}
