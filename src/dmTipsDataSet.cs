/*
 * Keeps a per-genre cache of tips and walks it. Load downloads the tips spec. For each genre-keyed
 * array it deletes that genre's old ".ps" files and saves every tip that parses. It also deletes
 * image files that no saved tip still references, and records the highest tip number in maxno.ps.
 * GetTips and GetTwoWayEnumrator read that number back and return an enumerator that moves around
 * the ring 0..maxno, stopping only on numbers whose "<n>.ps" file exists in the cache. When
 * maxno.ps cannot be loaded the range shrinks to tip 0 alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class dmTipsDataSet
{
  /// <summary>
  /// An enumerator that can also step backwards; like MoveNext, MovePrev returns false once no
  /// cached tip is left to land on.
  /// </summary>
  public interface ITwoWayEnumrator<Type> :
    IEnumerator<Type>
  {
    bool MovePrev();
  }

  /// <summary>
  /// Every enumerator handed out starts on the first cached tip found at or after start, wrapping
  /// past maxno to 0.
  /// </summary>
  public static IEnumerable<dmTipsData> GetTips( dmTipsData.Genre genre, int start=0 )
  {
    return new dmTipsDataEnumrable( genre, start );
  }

  private class dmTipsDataEnumrable : 
    IEnumerable<dmTipsData>
  {
    private dmTipsData.Genre genre;
    private int maxno, start;

    public dmTipsDataEnumrable( dmTipsData.Genre genre, int start )
    {
      this.genre = genre;
      this.start = start;
      // maxno is read once here, so enumerators from this object keep this range even if a later
      // Load rewrites maxno.ps.
      maxno = GetTipsMaxNo( genre );
    }

    public ITwoWayEnumrator<dmTipsData> GetTwoWayEnumrator()
    {
      return new dmTipsDataEnumrator( genre, start, maxno );
    }

    public IEnumerator<dmTipsData> GetEnumerator() 
    {
      return new dmTipsDataEnumrator(genre, start, maxno );
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return new dmTipsDataEnumrator( genre, start, maxno );
    }
  }

  /// <summary>
  /// Unlike a usual IEnumerator, the position is already on a cached tip after construction, so
  /// Current is usable before any MoveNext.
  /// </summary>
  private class dmTipsDataEnumrator :
    ITwoWayEnumrator<dmTipsData>
  {
    private dmTipsData.Genre genre;
    private int maxno;
    private int start;
    private int current;
    private bool done;
    
    public dmTipsDataEnumrator( dmTipsData.Genre genre, int start, int maxno )
    {
      this.genre = genre;
      this.start = start;
      this.maxno = maxno;

      current = start;
      SetCurrent( 1 );
    }

    /// <summary>
    /// Each read of Current loads the tip from the cache again; the loaded object is not kept.
    /// </summary>
    public dmTipsData Current { get { return dmTipsData.Load( genre, current ); } }
    object IEnumerator.Current { get { return dmTipsData.Load( genre, current ); } }

    public bool MoveNext()
    {
      if( done ) return false;
      // Forward wrap: with maxno 3, current goes 3 → 4 → 0, and SetCurrent then scans upward from
      // 0. Because of the wrap, MoveNext keeps returning true for as long as any tip file exists.
      if( ++current>maxno ) current = 0;
      SetCurrent(1);
      return !done;
    }

    public bool MovePrev()
    {
      if( done ) return false;
      // Backward wrap: current goes 0 → -1 → maxno, and SetCurrent(-1) then scans downward.
      if( --current<0 ) current = maxno;
      SetCurrent(-1);
      return !done;
    }

    public void Reset()
    {
      current = start;
      done = false;
      SetCurrent( 1 );
    }

    public void Dispose()
    {

    }

    /// <summary>
    /// Moves current in steps of vector through 0..maxno, wrapping at both ends, until
    /// "&lt;n&gt;.ps" exists. A full lap back to the starting number sets done. Example: maxno 2,
    /// only 0.ps and 2.ps cached, current 1, vector 1: 1 is missing, so current becomes 2, which is
    /// found.
    /// </summary>
    private void SetCurrent( int vector )
    {
      // presno marks where the scan began, so coming back to it means the whole ring was checked
      // without a hit.
      int presno = current;
      string dir = dmTipsData.CacheDirectory( genre );
      do
      {
        string file = current.ToString() + ".ps";
        if( dmParams.CacheFileExists( dir + file ) )
        {
          return;
        }
        current += vector;
        if( current>maxno ) current = 0;
        if( current<0 ) current = maxno;
      } while( current!=presno );
      done = true;
      return;
    }
  }

  public static ITwoWayEnumrator<dmTipsData> GetTwoWayEnumrator( dmTipsData.Genre genre, int start=0 )
  {
    return new dmTipsDataEnumrator( genre, start, GetTipsMaxNo(genre) );
  }

  public static int GetTipsMaxNo( dmTipsData.Genre genre )
  {
    MaxNoData data = new MaxNoData();
    if( JsonTool.LoadFromFile( dmTipsData.CacheDirectory(genre)+"/maxno.ps", data) )
    {
      return data.maxno;
    }
    return 0;
  }

  private class MaxNoData : JsonTool.IJsonConvetable
  {
    public MaxNoData()
    {
    }

    public MaxNoData(int maxno)
    {
      this.maxno = maxno;
    }

    public int maxno=0;
    public bool Parse( JSONObject json )
    {
      if( !json.IsNumber ) return false;

      maxno = (int)json.i;
      return true;
    }

    public void Write( JsonTool.Writer writer )
    {
      writer.Write( maxno );
    }
  }

  /// <summary>
  /// Coroutine. When the loader reports usecache, the existing cache is kept and nothing is
  /// rewritten.
  /// </summary>
  public static IEnumerator Load()
  {
    // ローダを作る
    dmLoadSpecNoSaveCache loader = new dmLoadSpecNoSaveCache( "/tips.json" );

    // ロード
    yield return loader.Load();

    if( loader.usecache )
    {
      yield break;
    }

    // The parser works in the background; this loop waits one frame per check until it finishes.
    JsonAsyncParser parser = new JsonAsyncParser( loader.data );
    while( parser.isRunning ) yield return null;

    JSONObject json = parser.json;
    // Accepts the genres either wrapped in a "tips" field or as the top-level object.
    if( json.IsObject && json.HasField("tips") )
    {
      json = json["tips"];
    }

    // A non-object payload is reported to dmPlayer as a network error, and the cache is left as it
    // was.
    if( !json.IsObject )
    {
      Debug.LogError( "TIPS NOT JSON OBJECT" );
      dmPlayer.Instance.error = dmPlayer.Error.Network;
      dmPlayer.Instance.errorMessage = "TIPS NOT JSON OBJECT";
      yield break;
    }

    float prev_time = Time.realtimeSinceStartup;
    // Each key names a genre. Values that are not arrays, and keys that TryStringToGenre rejects,
    // are skipped.
    for( int i=0; i<json.list.Count; ++i )
    {
      if( !json.list[i].IsArray ) continue;

      dmTipsData.Genre genre = dmTipsData.Genre.Download;
      if( !dmTipsData.TryStringToGenre( json.keys[i], out genre ) ) continue;

      // Old tip files are removed first, so tips missing from the new data disappear. Image files
      // survive this step and are pruned through cachelist.
      ClearTipsCache( genre );

      // Starts as every non-.ps file in the genre folder. Each image still referenced by a saved
      // tip is taken out, so only stale images remain to be deleted.
      HashSet<string> cachelist = ImageCacheList( genre );
      int maxno = 0;
      dmTipsData tipsdata = new dmTipsData();
      tipsdata.genre = genre;
      foreach( JSONObject data in json.list[i].list )
      {
        // Only tips that both parse and save count toward maxno and keep their image.
        if( tipsdata.Parse( data ) && tipsdata.Save() )
        {
          if( maxno<tipsdata.no ) maxno = tipsdata.no;
          if( tipsdata.image != null ) {
            cachelist.Remove( Path.GetFileName( tipsdata.image ) );
          }

          float now_time = Time.realtimeSinceStartup;
          // Yields a frame whenever more than 0.125 s of real time has passed since the last
          // yield, spreading the work over frames.
          if( (now_time-prev_time)>0.125f )
          {
            prev_time = now_time;
            yield return null;
          }
        }
      }

      yield return ClearTipsImageCache( genre, cachelist );

      // Written after the genre's tips are saved. If no tip saved, maxno is 0.
      JsonTool.WriteToFile( dmTipsData.CacheDirectory(genre)+"/maxno.ps", new MaxNoData(maxno) );
    }
  }

  /// <summary>
  /// Deletes only the ".ps" files (tip data and maxno.ps) directly inside the genre folder; a
  /// missing folder is a no-op.
  /// </summary>
  private static void ClearTipsCache( dmTipsData.Genre genre )
  {
    if( !Directory.Exists(dmParams.CachePath + dmTipsData.CacheDirectory(genre))    )
    {
      return;
    }

    string[] files = Directory.GetFiles( dmParams.CachePath + dmTipsData.CacheDirectory(genre) );
    foreach( string path in files )
    {
      string ext = Path.GetExtension(path);
      if( ext==".ps" ) File.Delete( path );
    }
  }

  /// <summary>
  /// Deletes each listed file name from the genre folder, using the same 0.125 s frame slicing as
  /// Load.
  /// </summary>
  private static IEnumerator ClearTipsImageCache( dmTipsData.Genre genre, HashSet<string> files )
  {
    if( !Directory.Exists(dmParams.CachePath + dmTipsData.CacheDirectory(genre))    )
    {
      yield break;
    }

    float prev_time = Time.realtimeSinceStartup;
    foreach( string name in files )
    {
      string path = dmParams.CachePath + dmTipsData.CacheDirectory(genre) + Path.DirectorySeparatorChar + name;
      File.Delete( path );

      float now_time = Time.realtimeSinceStartup;
      if( (now_time-prev_time)>0.125f )
      {
        prev_time = now_time;
        yield return null;
      }
    }
  }

  /// <summary>
  /// Collects the bare file names of every non-.ps file in the genre folder; the set is empty when
  /// the folder is missing.
  /// </summary>
  private static HashSet<string> ImageCacheList( dmTipsData.Genre genre )
  {
    HashSet<string> list = new HashSet<string>();
    if( !Directory.Exists(dmParams.CachePath + dmTipsData.CacheDirectory(genre))    )
    {
      return list;
    }

    string[] files = Directory.GetFiles( dmParams.CachePath + dmTipsData.CacheDirectory(genre) );
    foreach( string path in files )
    {
      string ext = Path.GetExtension(path);
      if( ext==".ps" ) continue;

      list.Add( Path.GetFileName(path) );
    }

    return list;
  }
}
