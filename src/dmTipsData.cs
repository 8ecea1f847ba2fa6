/*
 * Stores tips grouped by Genre, each in its own file at /tips/<genre>/<no>.ps, read and written
 * through dmCrypt. Load builds the path from a genre and number and parses that file. Setup fills
 * a tip from a dmElementData and saves it. LoadData fetches the tip's image from the local cache
 * or the site and stores downloaded bytes beside the tip files.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class dmTipsData : JsonTool.IJsonConvetable
{
    public enum Genre {
        Download,
        QuestLoading,
        QuestRetire,
    }

    private Genre genre_;
    private int no_;
    private string title_;
    private string image_;
    private string body_;

    public dmTipsData(){}

    // 型変換
    public static bool TryStringToGenre(string str, out Genre genre){
        // Matches exact names only; an unknown string returns false with genre set to Download.
        switch(str) {
        case "Download": genre = Genre.Download; return true;
        case "QuestLoading": genre = Genre.QuestLoading; return true;
        case "QuestRetire": genre = Genre.QuestRetire; return true;
        }
        genre = Genre.Download;
        return false;
    }

    // ジャンル
    public Genre genre { get { return genre_; } set { SetGenre(value); } }

    // No
    public int no { get { return no_; } }

    // タイトル
    public string title { get { return title_; } }

    // 説明画像
    public string image { get { return image_; } }

    // 説明文
    public string body { get { return body_; }}

    // ファイルパス
    public string path { get { return CacheDirectory(genre) + no.ToString() + ".ps"; } }

    // 説明画像ファイルパス
    public string image_cache_path { get { return image != null ? (CacheDirectory(genre) + Path.GetFileName(image)) : null; } }

    // ファイルパス
    public static string CacheDirectory(Genre genre) { return "/tips/" + genre.ToString() + "/";}

    // 説明画像のダウンロード
    public IEnumerator LoadData(Action<Texture2D> call){
        // With no image the callback still runs, with null, so callers get a result in this case
        // too.
        if (image == null) {
            if(call != null) call(null);
            yield break;
        }

        var loadFromCache = false;
        string imagepath = image_cache_path;
        string imageurl = Config.Get().networkConfig.siteURL + image;
        if (dmParams.CacheFileExists(imagepath)) {
            imageurl = "file://" + dmParams.CachePath + imagepath;
            loadFromCache = true;
        }

        UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageurl);
        yield return www.SendWebRequest();

        if( www.isNetworkError || www.isHttpError || (www.error != null && www.error != string.Empty)) {
            Debug.LogError("TIPS TEXTURE DOWNLOAD FAILED " + imageurl + " => CODE:" + www.responseCode.ToString() + ", ERROR:" + (www.error != null ? www.error : "(null)"));
            if (call != null) call(null);
            www.Dispose();
            yield break;
        }
        var h = (DownloadHandlerTexture)(www.downloadHandler);
        var t = h.texture;
        if (call != null) call(t);
        if (t != null) {
            // Only network downloads are saved. The raw bytes go to the same cache path the next
            // call checks, and a write error is only logged.
            if (!loadFromCache) {
                // save
                try {
                    File.WriteAllBytes(dmParams.CachePath + imagepath, h.data);
                } catch(Exception e) {
                    Debug.LogError(e.Message);
                }
            }
        }
        www.Dispose();
    }

    // ジャンルの変更
    public void SetGenre(Genre genre){
        this.genre_ = genre;
    }

    // ローカルファイルに保存
    public bool Save(){
        return dmCrypt.WriteToFile(path, this);
    }

    // ロード
    public static dmTipsData Load(Genre genre, int no)
    {
        var inst = new dmTipsData();
        inst.genre_ = genre;
        inst.no_ = no;
        // genre_ and no_ are set before loading because path depends on them; returns null if the
        // file cannot be read.
        return dmCrypt.LoadFromFile(inst.path, inst) ? inst : null;
    }

    // ラビログから作成
    public int Setup(dmElementData elem, int baseTipsMaxNo, int maxno)
    {
        genre_ = Genre.Download;
        // Example: baseTipsMaxNo 1000 and dictionary 25 give no 1025. With maxno 1010 the result
        // is 1025; if Save fails, 1010 is returned unchanged.
        no_ = baseTipsMaxNo + elem.dictionary;
        title_ = elem.name;
        body_ = elem.explain;
        image_ = null;

        if (!Save()) {
            return maxno;
        }
        return no > maxno ? no : maxno;
    }

    // パース
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject) return JsonTool.Log("must be object");

        // フィールド 
        if (!json.GetField(ref no_, "no")) return JsonTool.Log("no");
        if (!json.GetField(ref title_, "title")) return JsonTool.Log("title");
        if (!json.GetField(ref body_, "body")) return JsonTool.Log("body");

        if (json.HasField("image")) {
            if (!json.GetField(ref image_, "image")) return JsonTool.Log("image");
        } else {
            image_ = null;
        }

        // あとから入ったパラメータたち
        if (json.HasField("genre")) {
            // genre is optional; when it is absent, genre_ keeps its current value, which Load has
            // already set from its argument.
            if (!JsonTool.TryParse<Genre>(json["genre"], ref genre_)) return JsonTool.Log("genre");
        }

        return true;
    }

    // ダンプ
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        // genre is always written, so a saved tip records its genre even if its source JSON had
        // none.
        writer.Write("genre", genre);
        writer.Write("no", no);
        writer.Write("title", title);
        if (image != null) {
            writer.Write("image", image);
        }
        writer.Write("body", body);

        writer.EndObject();
    }
}
