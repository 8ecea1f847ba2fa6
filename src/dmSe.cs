/*
 * Plays short sound effects through a pool of AudioSource components on one persistent object,
 * created on first request from the Resources prefab "SE". Get builds the instance lazily; Start
 * then gathers the object's AudioSources into a rotating queue and loads the saved effect volume.
 * Play and GetFreeAudioSource walk that queue looking for an idle source, while Stop and
 * ClearObject act on every source. The volume is a static value shared by all callers and written
 * to PlayerPrefs on each change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class dmSe : MonoBehaviour
{
    public AudioClip	tap1;
    public AudioClip	tap2;
    public AudioClip	view;
	
	//-------------------------------------
	private static dmSe instance_ = null;

	public static dmAudioResourceData Achievement	= new dmAudioResourceData("se/", "achievement.bundle",	"achievement.wav");

    /// <summary>
    /// 全体ボリューム
    /// </summary>
    public static float volume_ = MixVolume;

    /// <summary>
    /// Fixed factor that Play applies on top of the user volume, e.g. a stored 0.6 gives a source
    /// volume of 0.24; it also seeds volume_ until Start loads the saved value.
    /// </summary>
    public const float MixVolume = 0.4f;
	
	//-------------------------------------
	public static dmSe Get()
	{
		// Only the first call loads and instantiates the prefab; if the prefab lacks a dmSe
		// component, instance_ stays null and the next call instantiates again.
		if (instance_ == null)
		{
			GameObject prefab = Resources.Load<GameObject>("SE");
			GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
			instance_ = obj.GetComponent<dmSe>();
		}
		return instance_;
	}

    public static dmSe Instance
    {
        get { return Get(); }
    }

    //---------------------------------------------------
    public static float volume
    {
        get { return volume_; }
        set { SetVolume(value); }
    }

    /// <summary>
    /// タップ１再生
    /// </summary>
    public AudioSource PlayTap1()
    {
        return Play(tap1);
    }

    /// <summary>
    /// タップ２再生
    /// </summary>
    public AudioSource PlayTap2()
    {
        return Play(tap2);
    }

    /// <summary>
    /// 閲覧再生
    /// </summary>
    public AudioSource PlayView()
    {
        return Play(view);
    }

    public AudioSource Play(AudioClip clip)
    {
        if (clip == null) return null;

        // Each pass moves the head to the back, so every source is checked once and the chosen one
        // ends up last; e.g. queue A,B,C with A busy plays on B and leaves C,A,B. When all are
        // busy the clip is not played and null is returned.
        for (int i = 0; i < sources.Length; ++i)
        {
            AudioSource source = sourceQueue.Dequeue();
            sourceQueue.Enqueue(source);
            if (source.isPlaying) continue;

            source.clip = clip;
            source.volume = volume * MixVolume;
            source.loop = false;
            source.Play();
            return source;
        }

        return null;
    }

    public AudioSource GetFreeAudioSource()
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            AudioSource source = sourceQueue.Dequeue();
            sourceQueue.Enqueue(source);
            if (source.isPlaying) continue;
            return source;
        }
        return null;
    }

    /// <summary>
    /// 演奏中の音を止める
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < sources.Length; ++i)
        {
            if (sources[i].isPlaying)
            {
                sources[i].Stop();
            }
        }
    }

    //-----------------------------------------
    public void OnSceneChange()
    {
    }

    /// <summary>
    /// AudioClip
    /// </summary>
    public void ClearObject()
    {
        Stop();
        for (int i = 0; i < sources.Length; ++i)
        {
            AudioClip clip = sources[i].clip;
            sources[i].clip = null;
            if (clip != null)
            {
                clip.UnloadAudioData();
            }
        }
    }

    void Start()
    {
        volume_ = PlayerPrefs.GetFloat("volume/se", 0.6f);
        // Play, GetFreeAudioSource, Stop and ClearObject read sources, so they rely on Start
        // having run; DontDestroyOnLoad keeps the pool across scene loads.
        sources = GetComponents<AudioSource>();
        foreach (AudioSource source in sources)
        {
            sourceQueue.Enqueue(source);
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// ボリュームを設定
    /// </summary>
    static void SetVolume(float volume)
    {
        // Saved at once so the value survives a restart and is read back in Start.
        PlayerPrefs.SetFloat("volume/se", volume);
        PlayerPrefs.Save();
        volume_ = volume;
    }

    AudioSource[] sources;
    Queue<AudioSource> sourceQueue = new Queue<AudioSource>();
}
