/*
 * Describes one timed voice scene for a voice id and situation: a timeline of commands, each of
 * which may show a texture and may play a clip at a given offset in seconds. Each command turns
 * its graphic and voice names into bundle resources when parsed, and Load fetches them one after
 * another. Play loads first if any bundle is absent, then walks the timeline against a clock
 * started after loading, hands textures to a callback and plays clips on a given AudioSource.
 * CachePath gives the file each script is stored under, which dmVoiceScriptDataSet writes and
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class dmVoiceScriptData : JsonTool.IJsonConvetable
{
    public class TimelineCommand : JsonTool.IJsonConvetable
    {
        private float time_;
        private string graphic_;
        private string voice_;
        private dmResourceData graphicResource_;
        private dmResourceData voiceResource_;

        public TimelineCommand()
        {
        }

        public float time { get { return time_; } }
        public string graphic { get { return graphic_; } }
        public string voice { get { return voice_; } }

        public Texture2D texture { get { return GetTexture(); } }
        public AudioClip audioClip { get { return GetAudioClip(); } }

        public bool isLoaded { get { return IsLoaded(); } }

        /// <summary>
        /// Loads the graphic before the voice; a command with neither does nothing.
        /// </summary>
        public IEnumerator Load()
        {
            if(graphicResource_ != null)
            {
                yield return graphicResource_.Load();
            }

            if(voiceResource_ != null)
            {
                yield return voiceResource_.Load();
            }
        }

        /// <summary>
        /// Graphics come from the chara folder and voices from the voice folder, with the bundle
        /// named after the lowercased asset, e.g. "Foo" gives "foo.bundle".
        /// </summary>
        private void Setup(float time, string graphic, string voice)
        {
            time_ = time;
            graphic_ = graphic;
            voice_ = voice;

            if(graphic != null)
            {
                graphicResource_ = new dmResourceData("chara/", GetBundlePath(graphic), graphic);
            }

            if(voice != null)
            {
                voiceResource_ = new dmResourceData("voice/", GetBundlePath(voice), voice);
            }
        }

        /// <summary>
        /// Loaded when every resource it has is present; a command with no resources counts as
        /// loaded.
        /// </summary>
        private bool IsLoaded()
        {
            if(graphicResource_ != null && !dmBundleManager.Get().HasBundle(graphicResource_)) return false;
            if(voiceResource_ != null && !dmBundleManager.Get().HasBundle(voiceResource_)) return false;

            return true;
        }

        private string GetBundlePath(string path)
        {
            return path.ToLower() + ".bundle";
        }

        private Texture2D GetTexture()
        {
            if(graphicResource_ == null) return null;

            return dmBundleManager.Get().GetAsset<Texture2D>(graphicResource_);
        }

        private AudioClip GetAudioClip()
        {
            if (voiceResource_ == null) return null;

            return dmBundleManager.Get().GetAsset<AudioClip>(voiceResource_);
        }
                
        /// <summary>
        /// time is required; graphic and voice are optional and reset to null when absent, so no
        /// resource is made for them.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject) return JsonTool.Log("must be object");
            if (!json.GetField(ref time_, "time")) return JsonTool.Log("time");
            if (!json.GetField(ref graphic_, "graphic")) graphic_ = null;
            if (!json.GetField(ref voice_, "voice")) voice_ = null;
            
            Setup(time, graphic, voice);
            return true;
        }

        /// <summary>
        /// Leaves out null fields, matching what Parse treats as optional.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("time", time);
            if (graphic != null) writer.Write("graphic", graphic);
            if (voice != null) writer.Write("voice", voice);
            writer.EndObject();
        }
    }

    private string voiceId_;
    private string situation_;
    private List<TimelineCommand> timeline_ = new List<TimelineCommand>();

    public dmVoiceScriptData()
    {
    }

    public string voiceId { get { return voiceId_; } }
    public string situation { get { return situation_; } }
    public List<TimelineCommand> timeline { get { return timeline_; } }
    public string cache_path { get { return CachePath(voiceId, situation); } }
    public bool isLoaded { get { return IsLoaded(); } }

    /// <summary>
    /// e.g. voiceId "v01" and situation "Attack2" give "/vs/v01/Attack2.vs".
    /// </summary>
    public static string CachePath(string voiceId, string situation)
    {
        return "/vs/" + voiceId + "/" + situation + ".vs";
    }

    public delegate void DrawTexture(Texture2D texture);
    public delegate void OnFinish(dmVoiceScriptData voicescript);

    /// <summary>
    /// LoadingParts is shown only for the duration of loading.
    /// </summary>
    public IEnumerator Load(GameObject LoadingParts = null)
    {
        if (LoadingParts != null) LoadingParts.SetActive(true);

        foreach (var cmd in timeline)
        {
            yield return cmd.Load();
        }

        if (LoadingParts != null) LoadingParts.SetActive(false);
    }

    /// <summary>
    /// Each command waits until start + time, so offsets are absolute from the start, not gaps
    /// between commands; a command whose time is already past runs in the same frame. A negative
    /// volume means the dmVoice volume is used.
    /// </summary>
    public IEnumerator Play(DrawTexture drawTexture, AudioSource audioSource, GameObject LoadingParts = null, OnFinish call = null, float volume = -1.0f)
    {
        if (!isLoaded) yield return Load(LoadingParts);

        // Taken after loading, so loading time does not use up the schedule.
        float start = Time.time;
        for(int i=0;i<timeline.Count;++i)
        {
            var cmd = timeline[i];
            while (Time.time < start + cmd.time) yield return null;

            if (cmd.graphic != null)
            {
                drawTexture(cmd.texture);
            }

            if(cmd.voice != null)
            {
                // A new voice cuts off the previous one.
                if (audioSource.isPlaying) audioSource.Stop();
                audioSource.volume = (volume >= 0.0f) ? volume : dmVoice.volume;
                audioSource.clip = cmd.audioClip;
                audioSource.Play();
            }
        }
        
        // call runs only after the last clip has finished.
        while(audioSource.isPlaying)
        {
            yield return null;
        }

        if(call != null) call(this);

        yield break;
    }

    #region IJsonConvetable

    /// <summary>
    /// All three fields are required, and the timeline must parse as a list of commands.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject) return JsonTool.Log("must be log");
        if (!json.GetField(ref voiceId_, "voiceId")) return JsonTool.Log("voiceId");
        if (!json.GetField(ref situation_, "situation")) return JsonTool.Log("situation");

        if (!json.HasField("timeline")) return JsonTool.Log("timeline not found");
        return JsonTool.ParseList(json["timeline"], ref timeline_) || JsonTool.Log("timeline");
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("voiceId", voiceId);
        writer.Write("situation", situation);
        writer.Write("timeline", timeline);
        writer.EndObject();
    }
    
    #endregion

    private bool IsLoaded()
    {
        foreach (var cmd in timeline)
        {
            if(!cmd.isLoaded) return false;
        }

        return true;
    }
}
