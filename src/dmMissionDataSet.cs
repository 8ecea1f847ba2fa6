/*
 * Keeps mission definitions in per-genre encrypted cache files and rebuilds them from a downloaded
 * mission JSON. Load fetches the JSON as a coroutine and hands the text to a worker thread. There,
 * Parse groups every mission by genre and then by id, sorts each genre, writes one file per genre
 * and finally writes a genre-list file. The read paths (Find, LoadGenreDateFromCache, Dump, Write)
 * start from that genre list or a genre name and reload the matching file on every call, so no
 * mission data is held in memory between calls. dmMissionGenreData and dmMissionGroupData are the
 * two nesting levels, and both flatten back to a plain mission sequence when enumerated or
 * written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;


public class dmMissionDataSet : JsonTool.IJsonConvetable
{
    /// <summary>
    /// Serialized form of the genre-list file: a set of genre names read and written as a JSON
    /// list.
    /// </summary>
    class GenreListData : JsonTool.IJsonConvetable
    {
        public HashSet<string> genrelist = new HashSet<string>();

        public GenreListData()
        {
        }

        public bool Parse(JSONObject json)
        {
            return JsonTool.ParseList(json, ref genrelist);
        }

        public void Write(JsonTool.Writer writer)
        {
            writer.Write(genrelist);
        }
    }

    /// <summary>
    /// Created lazily on the first Get call and shared afterwards; the public constructor still
    /// allows separate instances, which use the same cache paths.
    /// </summary>
    static dmMissionDataSet instance_ = null;

    public static dmMissionDataSet Get()
    {
        if (instance_ == null)
        {
            instance_ = new dmMissionDataSet();
        }
        return instance_;
    }

    public dmMissionDataSet()
    {
    }

    /// <summary>
    /// 指定したジャンルのミッションデータをキャッシュから読み込む
    /// </summary>
    /// <param name="genre"></param>
    /// <returns></returns>
    public dmMissionGenreData Find(string genre)
    {
        // A new object is built and filled from the genre's file on every call; null means the
        // file could not be loaded, and Dump and Write skip such genres.
        dmMissionGenreData gd = new dmMissionGenreData(genre);
        if (!dmCrypt.LoadFromFile((string)genre_cache_path(genre), (JsonTool.IJsonConvetable)gd))
        {
            return null;
        }
        return gd;
    }

    /// <summary>
    /// キャッシュから全てのミッションジャンルデータを読み込み結果を返す
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, dmMissionGenreData> LoadGenreDateFromCache()
    {
        // Returns null only when the genre list itself cannot be loaded; a genre whose file fails
        // to load is left out, so an empty dictionary is possible. Keys come from a set, so Add
        // never meets a duplicate.
        HashSet<string> genrelist = LoadGenreList();
        if (genrelist == null)
        {
            return null;
        }
        Dictionary<string, dmMissionGenreData> result = new Dictionary<string, dmMissionGenreData>();
        foreach (string g in genrelist)
        {
            dmMissionGenreData gd = new dmMissionGenreData(g);
            if (dmCrypt.LoadFromFile((string)genre_cache_path(g), (JsonTool.IJsonConvetable)gd))
            {
                result.Add(g, gd);
            }
        }
        return result;
    }

    /// <summary>
    /// 指定のミッションジャンルデータをキャッシュに保存する
    /// </summary>
    /// <param name="genredata"></param>
    /// <returns></returns>
    public bool SaveGenreDataToCache(dmMissionGenreData genredata)
    {
        return dmCrypt.WriteToFile((string)genre_cache_path(genredata.genre), (JsonTool.IJsonConvetable)genredata);
    }

    /// <summary>
    /// キャッシュを持っているか
    /// "/spec/missionset/xxx.ps"というパスでチェック
    /// </summary>
    /// <param name="genre"></param>
    /// <returns></returns>
    public bool ContainsKey(string genre)
    {
        // Checks only that the genre file exists under the cache root; it neither loads nor
        // validates the file.
        string path = dmParams.CachePath + (string)genre_cache_path(genre);
        return File.Exists(path);
    }

    /// <summary>
    /// キャッシュから全てを読み込んで表示
    /// </summary>
    /// <returns></returns>
    public string Dump()
    {
        StringBuilder sb = new StringBuilder();

        Dump(sb, string.Empty);

        return sb.ToString();
    }

    /// <summary>
    /// キャッシュから全てを読み込んでバッファに吐き出し
    /// </summary>
    /// <param name="sb"></param>
    /// <param name="tab"></param>
    public void Dump(StringBuilder sb, string tab = "")
    {
        dmMissionGenreData GD;
        HashSet<string> genrelist = LoadGenreList();
        if (genrelist == null)
        {
            return;
        }

        foreach (string g in genrelist)
        {
            // Genres that are listed but have no readable file are skipped, such as names that
            // came only from string entries in the source JSON.
            if ((GD = Find(g)) != null)
            {
                foreach (dmMissionData MD in GD)
                {
                    MD.Dump(sb, tab);
                }
            }
        }
    }

    /// <summary>
    /// JSONファイルからの読み込み
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public bool Parse(JSONObject json)
    {
        // 同期読み込みの場合、パースはここに入る

        // mission => missionset に変更
        // ファイル先頭の missionsetというフィールド名も取り除く
        if (json.IsObject && json.HasField("missionset"))
        {
            // The source may wrap the array in a top-level missionset field; unwrapping it lets
            // the wrapped and the bare array forms parse the same way.
            json = json["missionset"];
        }

        // Anything other than an array fails here, before any cache file is touched.
        if (!json.IsArray)
        {
            return false;
        }

        GenreListData gd = new GenreListData();
        HashSet<string> genrelist = new HashSet<string>();
        Dictionary<string, dmMissionGenreData> datalist = new Dictionary<string, dmMissionGenreData>();

        // Example: the entries "A", {genre B, id x}, {genre B, id x}, {genre B, id y} give genre B
        // with group x holding two missions and group y holding one. Only B gets a file, and the
        // genre list holds A and B.
        foreach (JSONObject j in json.list)
        {
            if (j.IsString)
            {   // ジャンルVer2から文字列であることがある
                // A bare string names a genre without adding missions; it enters the genre list
                // but gets no genre file of its own.
                genrelist.Add(j.str);
                continue;
            }
            dmMissionData md = new dmMissionData();
            // One malformed mission aborts the whole parse before anything is written, so the
            // existing cache files stay as they were.
            if (!md.Parse(j))
            {
                return false;
            }
            dmMissionGenreData group;
            if (!datalist.TryGetValue(md.genre, out group))
            {
                group = new dmMissionGenreData(md.genre);
                datalist.Add(group.genre, group);
            }
            dmMissionGroupData missions;
            // Groups are appended in source order here and are put in order only by the Sort call
            // below.
            if (!group.TryGetValue(md.id, out missions))
            {
                missions = new dmMissionGroupData(md.id);
                group.groups.Add(missions);
            }
            missions.missions.Add(md);
        }

        foreach (KeyValuePair<string, dmMissionGenreData> it in datalist)
        {
            // Sorting before writing puts groups in id order and renumbers each mission's index,
            // so the file holds the final order.
            it.Value.Sort();
            // If one genre file fails, earlier genres are already rewritten, but the genre list is
            // not, so it still names the previous set.
            if (!dmCrypt.WriteToFile((string)genre_cache_path(it.Value.genre), (JsonTool.IJsonConvetable)it.Value))
            {
                return JsonTool.Log("write failed", false);
            }
            genrelist.Add(it.Key);
        }

        gd.genrelist = genrelist;
        // The genre list is written last, only after every genre file succeeded, and its write
        // result becomes the result of Parse.
        return dmCrypt.WriteToFile((string)genrelist_cache_path(), (JsonTool.IJsonConvetable)gd);
    }

    public void Write(JsonTool.Writer writer)
    {
        // Emits one flat JSON array of all missions, with genres in sorted name order and missions
        // in their stored order; genres whose file cannot be loaded contribute nothing.
        List<string> keys = new List<string>(LoadGenreList());
        keys.Sort();

        writer.BeginArray();
        dmMissionGenreData gd;
        foreach (string genre in keys)
        {
            if ((gd = Find(genre)) != null)
            {
                foreach (dmMissionData md in gd)
                {
                    writer.Write(md);
                }
            }
        }
        writer.EndArray();
    }

    /// <summary>
    /// JSONファイルからの読み込み
    /// 修正：非同期に対応
    /// </summary>
    /// <returns></returns>
    public IEnumerator Load()
    {
        // Runs as a coroutine that ends only after the worker thread has finished, so the caller
        // must keep iterating it until then.
        Debug.Log("LoadMissionSet at " + Time.realtimeSinceStartup);
        dmLoadSpecNoSaveCache loader = new dmLoadSpecNoSaveCache("/missionset.json");
        yield return loader.Load();
        // When the download fails or the loader reports that it used its cache, nothing is parsed
        // and the mission files stay as they are.
        if (!loader.success || loader.usecache)
        {
            yield break;
        }   // 非同期読み込み失敗かキャッシュ使用済みだった時は戻る

        // The coroutine yields one frame at a time while the thread is alive, so whoever waits on
        // Load resumes only after all writes are done or parsing has failed.
        Thread thread = new Thread(new ParameterizedThreadStart(ParseThread));
        thread.Start(loader.data);
        while (thread.IsAlive)
        {
            yield return null;
        }
    }

    void ParseThread(object data)
    {
        // ここは同期読み込みと同じ
        // Parseで全てのミッションを暗号化して書き込んでいるので
        // スレッド内にしないと処理完了まで時間がかかってしまうもよう

        JSONObject json = new JSONObject((string)data, -2, false, false);
        // Only a successful parse marks the missionset spec as cached through
        // dmLoadSpec.SetSpecCache; a failed parse leaves that mark untouched.
        if (Parse(json))
        {
            dmLoadSpec.SetSpecCache("missionset");
        }
    }

    /// <summary>
    /// Paths are relative to the cache root; for genre B the file is /spec/missionset/B.ps. The
    /// genre list uses a different extension in the same folder.
    /// </summary>
    string genre_cache_path(string genre)
    {
        return "/spec/missionset/" + genre + ".ps";
    }
    string genrelist_cache_path()
    {
        return "/spec/missionset/genrelist.lps";
    }

    /// <summary>
    /// ジャンルリストをキャッシュから読み込み結果を返す
    /// </summary>
    /// <returns></returns>
    public HashSet<string> LoadGenreList()
    {
        GenreListData gd = new GenreListData();
        // null when the list file is absent or unreadable; callers treat that as having no cached
        // missions.
        if (!dmCrypt.LoadFromFile((string)genrelist_cache_path(), (JsonTool.IJsonConvetable)gd))
        {
            return null;
        }
        return gd.genrelist;
    }
}

/// <summary>
/// One genre's missions, grouped by mission id into dmMissionGroupData entries that enumerate and
/// serialize as a single flat mission sequence.
/// </summary>
public class dmMissionGenreData : JsonTool.IJsonConvetable, IEquatable<dmMissionGenreData>, IComparable<dmMissionGenreData>, IEnumerable<dmMissionData>
{
    public string genre;
    public List<dmMissionGroupData> groups = new List<dmMissionGroupData>();

    public dmMissionGenreData(string genre)
    {
        this.genre = genre;
    }

    public bool TryGetValue(string g, out dmMissionGroupData group)
    {
        // Lookup is a linear search over the groups by id; group receives null when the id is
        // absent.
        group = FindGroup(g);
        return group != null;
    }

    public dmMissionGroupData FindGroup(string id)
    {
        return groups.Find(g => g.id == id);
    }

    public bool ConteinsGroup(string id)
    {
        return FindGroup(id) != null;
    }

    /// <summary>
    /// ソート
    /// </summary>
    public void Sort()
    {
        // Each group sorts and renumbers its own missions before the groups themselves are ordered
        // by id.
        foreach (var g in groups)
        {
            g.Sort();
        }
        groups.Sort();
    }

    /// <summary>
    /// ジェネリック用の比較関数
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(dmMissionGenreData other)
    {
        // Orders by genre name using culture-sensitive string comparison; other must not be null.
        return genre.CompareTo(other.genre);
    }

    /// <summary>
    /// ジェネリック用の比較関数
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(dmMissionGenreData other)
    {
        // Equal only when the names match and the groups are pairwise equal in the same order, so
        // the same groups in a different order compare unequal until both sides are sorted.
        if (!genre.Equals(other.genre))
        {
            return false;
        }
        if (!groups.SequenceEqual(other.groups))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// このノードにぶら下がっている全てのリソースを列挙する
    /// </summary>
    /// <returns></returns>
    public IEnumerator<dmMissionData> GetEnumerator()
    {
        foreach (dmMissionGroupData g in groups)
        {
            foreach (dmMissionData m in g.missions)
            {
                yield return m;
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        foreach (dmMissionGroupData g in groups)
        {
            foreach (dmMissionData m in g.missions)
            {
                yield return m;
            }
        }
    }

    /// <summary>
    /// JSONファイルからの読み込み
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public bool Parse(JSONObject json)
    {
        // An object is accepted as well as an array; its field values are read as missions in
        // their stored order.
        if ((!json.IsArray) && (!json.IsObject))
        {
            return false;
        }

        foreach (JSONObject j in json.list)
        {
            dmMissionData md = new dmMissionData();
            if (!md.Parse(j))
            {
                return false;
            }
            dmMissionGroupData group;
            // Missions that share an id land in the same group, and are appended to any groups
            // already present from earlier parses.
            if (!TryGetValue(md.id, out group))
            {
                group = new dmMissionGroupData(md.id);
                groups.Add(group);
            }
            group.missions.Add(md);
        }

        // Sorting here also assigns each mission its index within its group.
        Sort();

        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        // Writes the flat mission array without the group structure; Parse regroups the missions
        // by id when reading them back.
        writer.BeginArray();
        foreach (dmMissionGroupData g in groups)
        {
            foreach (dmMissionData m in g.missions)
            {
                writer.Write(m);
            }
        }
        writer.EndArray();
    }
}

/// <summary>
/// Missions that share one id, kept as an ordered list whose positions are copied into each
/// mission's index field by Sort.
/// </summary>
public class dmMissionGroupData : IEquatable<dmMissionGroupData>, IEnumerable<dmMissionData>, IComparable<dmMissionGroupData>
{
    public string id;
    public List<dmMissionData> missions = new List<dmMissionData>();

    public dmMissionGroupData(string id)
    {
        this.id = id;
    }

    public dmMissionData this[int index]
    {
        get
        {
            return missions[index];
        }
    }

    /// <summary>
    /// 所属するチップの数を返す
    /// </summary>
    public int Count
    {
        get { return missions.Count; }
    }

    public dmMissionData Find(int no)
    {
        return missions.Find(data => data.no == no);
    }

    public bool ContainsKey(int no)
    {
        return Find(no) != null;
    }

    public void Sort()
    {
        // After sorting by the missions' own ordering, index is rewritten as 0 to Count-1 to match
        // list position. Any later change to the list leaves these indexes out of step until Sort
        // runs again.
        missions.Sort();

        for (int i=0; i< missions.Count; i++)
        {
            missions[i].index = i;
        }
    }

    /// <summary>
    /// ジェネリック用の比較関数
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        dmMissionGroupData other = (dmMissionGroupData)obj;
        return Equals(other);
    }

    /// <summary>
    /// ジェネリック用の比較関数
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(dmMissionGroupData other)
    {
        // null compares unequal; otherwise both the id and the missions, in order, must match.
        if (other == null)
        {
            return false;
        }
        if (id != other.id)
        {
            return false;
        }
        if (!missions.SequenceEqual(other.missions))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// HashSetを使用するために実装する
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Hashes only the id, which stays consistent with Equals because equal groups always share
        // an id.
        return id.GetHashCode();
    }

    public override string ToString()
    {
        // Example: id x with two missions gives "x(2)".
        return id + "(" + missions.Count.ToString() + ")";
    }

    /// <summary>
    /// このノードにぶら下がっている全てのリソースを列挙する
    /// </summary>
    /// <returns></returns>
    public IEnumerator<dmMissionData> GetEnumerator()
    {
        return missions.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return missions.GetEnumerator();
    }

    public int CompareTo(dmMissionGroupData other)
    {
        return id.CompareTo(other.id);
    }
}
