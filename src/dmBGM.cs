/*
 * Plays looping background music through two AudioSources on one prefab instance, switching
 * between them so one can fade out while the other fades in. Get lazily instantiates the "BGM"
 * prefab from Resources and caches its dmBGM component, and Start keeps that object alive across
 * scene loads. A clip given as dmResourceData is taken from dmBundleManager if its bundle is
 * already present, and is otherwise loaded by a coroutine and used when the load reports success.
 * curr marks the active source and back the other one, while the two coroutine fields let a new
 * fade stop an earlier one. The volume setting is kept in PlayerPrefs.
 */
using System.Collections;
using UnityEngine;

public class dmBGM : MonoBehaviour
{
    /// <summary>
    /// Preset descriptors passed to Play or CrossFade; each names the bgm folder, a bundle file and
    /// the clip inside it.
    /// </summary>
    static public dmResourceData Menu                   = new dmResourceData("bgm/", "bgm_menu.bundle", "bgm_menu.wav");
    static public dmResourceData QuestReady             = new dmResourceData("bgm/", "bgm_quest_ready.bundle", "bgm_quest_ready.wav");
    static public dmResourceData QuestFailure           = new dmResourceData("bgm/", "jingle_quest_failed.bundle", "jingle_quest_failed.wav");
    static public dmResourceData QuestClearIn           = new dmResourceData("bgm/", "jingle_quest_clear_in.bundle", "jingle_quest_clear_In.wav");
    static public dmResourceData QuestClearLoop         = new dmResourceData("bgm/", "jingle_quest_clear_loop.bundle", "jingle_quest_clear_Loop.wav");

    static public dmResourceData SummonAnim             = new dmResourceData("bgm/", "bgm_summon_intro.bundle", "bgm_summon_Intro.wav");
    static public dmResourceData SummonResult           = new dmResourceData("bgm/", "bgm_summon_loop.bundle", "bgm_summon_Loop.wav");

    /// <summary>
    /// Factor applied to every source's volume in Start and SetVolume; Play and the fades set the
    /// unscaled volume instead, e.g. volume 0.6 gives 0.3 after SetVolume but 0.6 after Play.
    /// </summary>
    public const float MixedVolume = 0.5f;
    private static dmBGM instance_ = null;
    private static float volume_ = 0.4f;
    /// <summary>
    /// Fade length in seconds used by the overloads that take no duration.
    /// </summary>
    public static float TimeToFade = 1.0f;
    /// <summary>
    /// Share of a crossfade during which both sources sound: the fade-in waits sec * (1 - ratio),
    /// so 1.0 starts both at once and 0.25 with a 1 s fade delays the fade-in by 0.75 s.
    /// </summary>
    public static float CrossFadeRatio = 1.0f;

    public static dmBGM Instance { get { return Get(); } }
    /// <summary>
    /// The setter goes through Get, so setting it creates the instance if none exists and also
    /// saves the value.
    /// </summary>
    public static float volume { 
        get { return volume_; } 
        set { dmBGM.Get().SetVolume(value); }
    }

    AudioSource[] audioSources;
    /// <summary>
    /// Index of the source that is not current: curr 0 gives 1, any other value gives 0.
    /// </summary>
    int back { get { return curr != 0 ? 0 : 1; } }
    int curr = 0;
    Coroutine fadeInCoroutine = null;
    Coroutine fadeOutCoroutine = null;

    /// <summary>
    /// Creates the instance on first use; later calls return the cached component.
    /// </summary>
    public static dmBGM Get()
    {
        if (instance_ == null)
        {
            GameObject obj = Resources.Load<GameObject>("BGM");
            var go = Instantiate(obj, Vector3.zero, Quaternion.identity);
            instance_ = go.GetComponent<dmBGM>();
            // Filled here too, since callers may use the instance before its Start runs.
            volume_ = PlayerPrefs.GetFloat("volume/bgm", 0.6f);
            instance_.audioSources = go.GetComponents<AudioSource>();
        }

        return instance_;
    }

    /// <summary>
    /// A present bundle plays at once; otherwise playback waits for the load coroutine, and nothing
    /// happens unless r is true and c is non-null.
    /// </summary>
    public void Play(dmResourceData bgm)
    {
        if (dmBundleManager.Get().HasBundle(bgm))
        {
            var clip = dmBundleManager.Get().GetAsset<AudioClip>(bgm);
            Play(clip);
        }
        else
        {
            StartCoroutine(bgm.Load<AudioClip>((c, r, m) =>
            {
                if (r && c != null)
                {
                    Play(c);
                }
            }));
        }
    }

    /// <summary>
    /// Switches to the other source with no fade, stopping the current one; if the current source
    /// is already playing a clip of the same name it returns without restarting. Example: with curr
    /// 0, source 0 stops, the clip starts on source 1 and curr becomes 1.
    /// </summary>
    public void Play(AudioClip clip)
    {
        if(curr == 0)
        {
            if (audioSources[0].isPlaying)
            {
                if (audioSources[0].clip.name == clip.name) return;
                audioSources[0].Stop();
            }

            audioSources[1].volume = volume;
            audioSources[1].clip = clip;
            audioSources[1].loop = true;
            audioSources[1].Play();
            curr = 1;
        }
        else
        {
            if (audioSources[1].isPlaying)
            {
                if (audioSources[1].clip.name == clip.name) return;
                audioSources[1].Stop();
            }

            audioSources[0].volume = volume;
            audioSources[0].clip = clip;
            audioSources[1].loop = true;
            audioSources[0].Play();
            curr = 0;
        }
    }

    /// <summary>
    /// Runs action at once and fades nothing when the sources are not set up yet or the current
    /// source is silent. Otherwise any running fade-out is stopped and a new one starts on curr.
    /// </summary>
    public void FadeOut(float sec, System.Action action = null)
    {
        if(audioSources == null)
        {
            if (action != null) action();
            return;
        }

        if (!audioSources[curr].isPlaying)
        {
            if (action != null) action();
            return;
        }

        StopFadeOut();
        fadeOutCoroutine = StartCoroutine(RunFadeOut(curr, sec, action));
    }

    public void FadeOut(System.Action action = null)
    {
        FadeOut(TimeToFade, action);
    }

    public void FadeIn(AudioClip clip, float sec, System.Action action = null)
    {
        FadeIn(clip, sec, 0.0f, action);
    }


    public void FadeIn(AudioClip clip, System.Action action = null)
    {
        FadeIn(clip, TimeToFade, 0.0f, action);
    }

    public void CrossFade(dmResourceData bgm, System.Action action = null)
    {
        CrossFade(bgm, TimeToFade, CrossFadeRatio, action);
    }

    /// <summary>
    /// If the load fails, the current music still fades out so that action runs.
    /// </summary>
    public void CrossFade(dmResourceData bgm, float sec, float crossfadeRatio, System.Action action = null)
    {
        if (dmBundleManager.Get().HasBundle(bgm))
        {
            var clip = dmBundleManager.Get().GetAsset<AudioClip>(bgm);
            CrossFade(clip, sec, crossfadeRatio, action);
        }
        else
        {
            StartCoroutine(bgm.Load<AudioClip>((c, r, m) =>
            {
                if (r && c != null)
                {
                    CrossFade(c, sec, crossfadeRatio, action);
                }
                else
                {
                    FadeOut(sec, action);
                }
            }));
        }
    }

    public void CrossFade(AudioClip clip, float sec, float crossfadeRatio, System.Action action = null)
    {
        // すでに指定クリップを再生中の場合はなにもしない
        if (audioSources[curr].isPlaying && audioSources[curr].clip.name == clip.name)
        {
            return;
        }

        // Example: sec 2 and ratio 0.5 give a 1 s delay before the new clip starts rising.
        float delay = sec * (1.0f - crossfadeRatio);

        // The fade-out gets no callback, so only the fade-in's end reports completion. FadeOut
        // reads curr and FadeIn reads back at this moment, so the two target different sources.
        FadeOut(sec);
        FadeIn(clip, sec, delay, action);
    }

    public void CrossFade(AudioClip clip, System.Action action = null)
    {
        CrossFade(clip, TimeToFade, CrossFadeRatio, action);
    }

    /// <summary>
    /// The target source is chosen at call time; a running fade-in is stopped first, and its action
    /// then never runs.
    /// </summary>
    private void FadeIn(AudioClip clip, float sec, float delay, System.Action action)
    {
        StopFadeIn();
        fadeInCoroutine = StartCoroutine(RunFadeIn(back, clip, sec, delay, action));
    }

    /// <summary>
    /// The volume is read only after the delay, so a volume change during the delay is picked up.
    /// With sec 0 the loop is skipped and the volume is set directly.
    /// </summary>
    IEnumerator RunFadeIn(int idx, AudioClip clip, float sec, float delay, System.Action action)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // Linear ramp from 0 to the target; e.g. sec 1 and volume 0.6 give 0.3 half a second in.
        var curve = AnimationCurve.Linear(0, 0, sec, volume);
        float start = Time.time;
        float end = start + sec;

        AudioSource source = audioSources[idx];

        source.clip = clip;
        source.volume = 0.0f;
        source.Play();

        while (Time.time < end)
        {
            var v = curve.Evaluate(Time.time - start);
            source.volume = v;
            yield return null;
        }

        // Snaps to the exact target, since the last frame before end may fall short of it.
        source.volume = volume;
        // curr changes only when the fade ends, so calls made during the fade still treat the old
        // source as current.
        curr = idx;

        if (action != null) action();

        fadeInCoroutine = null;
    }

    /// <summary>
    /// The ramp starts from the source's present volume, so a fade-out that interrupts another one
    /// does not jump back up.
    /// </summary>
    IEnumerator RunFadeOut(int idx, float sec, System.Action action)
    {
        AudioSource source = audioSources[idx];

        var curve = AnimationCurve.Linear(0, source.volume, sec, 0.0f);
        float start = Time.time;
        float end = start + sec;

        // A source that is already silent produces no fade; action runs immediately.
        if(!source.isPlaying)
        {
            if (action != null) action();
            yield break;
        }

        while (Time.time < end)
        {
            var v = curve.Evaluate(Time.time - start);
            source.volume = v;
            yield return null;
        }

        // Ends at zero and stopped, leaving the source ready for the next fade-in.
        source.volume = 0.0f;
        source.Stop();

        if (action != null) action();

        fadeOutCoroutine = null;
    }

    /// <summary>
    /// Stopping mid-fade leaves the source at whatever volume it had reached and skips the action.
    /// </summary>
    void StopFadeIn()
    {
        if (fadeInCoroutine == null) return;
        StopCoroutine(fadeInCoroutine);
        fadeInCoroutine = null;
    }

    void StopFadeOut()
    {
        if (fadeOutCoroutine == null) return;
        StopCoroutine(fadeOutCoroutine);
        fadeOutCoroutine = null;
    }

    /// <summary>
    /// Repeats the setup done in Get for an instance created by other means, and sets looping on
    /// both sources.
    /// </summary>
    void Start()
    {
        volume_ = PlayerPrefs.GetFloat("volume/bgm", 0.6f);
        audioSources = this.GetComponents<AudioSource>();
        audioSources[0].loop = true;
        audioSources[1].loop = true;
        audioSources[0].volume = volume * MixedVolume;
        audioSources[1].volume = volume * MixedVolume;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The parameter hides the static volume property, so every volume in this body is the
    /// argument. The value is saved at once with PlayerPrefs.Save.
    /// </summary>
    private void SetVolume(float volume)
    {
        volume_ = volume;

        foreach (var s in audioSources)
        {
            s.volume = volume * MixedVolume;
        }

        PlayerPrefs.SetFloat("volume/bgm", volume);
        PlayerPrefs.Save();
    }
}
