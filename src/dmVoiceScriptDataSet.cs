/*
 * Keeps the voice scripts as separate cache files and reads them back one at a time. Load
 * downloads one JSON holding every script, then parses it on a worker thread that writes each
 * script through dmCrypt to the path from CachePath. Find later rebuilds a single script from its
 * file on demand, so only scripts written by an earlier Load can be found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class dmVoiceScriptDataSet
{
    private static dmVoiceScriptDataSet instance_;

    public static dmVoiceScriptDataSet Get()
    {
        if(instance_ == null)
        {
            instance_ = new dmVoiceScriptDataSet();
        }

        return instance_;
    }

    public static dmVoiceScriptDataSet Instance { get { return Get(); } }

    /// <summary>
    /// If the download fails the coroutine ends and existing cache files stay as they were.
    /// Otherwise it polls the thread each frame, so a caller yielding on it resumes only once every
    /// file is written.
    /// </summary>
    public IEnumerator Load()
    {
        Debug.Log("LoadVoiceScript at " + Time.realtimeSinceStartup);

        var loader = new dmLoadSpecNoSaveCache("/voicescriptset.json");
        yield return loader.Load();

        if (!loader.success) yield break;

        Thread thread = new Thread(ParseThread);
        thread.Start(loader.data);

        while (thread.IsAlive)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Accepts the list wrapped in a "voicescriptset" field or bare; if the list fails to parse, no
    /// file is written.
    /// </summary>
    void ParseThread(object data)
    {
        var json = new JSONObject((string)data);
        if (json.HasField("voicescriptset")) json = json["voicescriptset"];

        List<dmVoiceScriptData> list = new List<dmVoiceScriptData>();
        if(JsonTool.ParseList(json, ref list))
        {
            foreach (var voicescript in list)
            {
                dmCrypt.WriteToFile(voicescript.cache_path, voicescript);
            }
        }
    }

    /// <summary>
    /// Builds a new object from disk on every call, with no in-memory cache; null when the file is
    /// missing or fails to load.
    /// </summary>
    public dmVoiceScriptData Find(string elementId, string situation)
    {
        string path = dmVoiceScriptData.CachePath(elementId, situation);
        if (!dmParams.CacheFileExists(path)) return null;

        dmVoiceScriptData voiceScriptData = new dmVoiceScriptData();
        if (!dmCrypt.LoadFromFile(path, voiceScriptData)) return null;

        return voiceScriptData;
    }
}
