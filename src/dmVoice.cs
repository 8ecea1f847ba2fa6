/*
 * Caches voice AudioClips in twelve lists, one per dmVoiceData.Type value, so a type's int value
 * must be below 12. The Load coroutines fill those lists from resources: every clip in a type's
 * dmVoiceList, a single index, or an explicit bundle path. GetAudioClip picks a clip at random or
 * by index, and ClearObject unloads the clips, releases their voice bundles under the voice id
 * from the last list-based Load, and empties the cache. Volume is a static value read lazily from
 * PlayerPrefs and saved on each change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class dmVoice
{
	string						voiceid_;
	List<AudioClip>[]			audio_ = new List<AudioClip>[12];
	static float                volume_ = -1;

    //-----------------------------------------------------------
    public static float volume
    {
        get { return GetVolume(); }
        set { SetVolume(value); }
    }

	/// <summary>
	/// ボイスを読み込む
	/// </summary>
    public IEnumerator Load(dmElementData.ElementType elemtype, dmVoiceData.Type voicetype, dmVoiceData voicedata, int maten)
	{
		voiceid_		= voicedata.voiceid;
		int	 ivoicetype	= (int) voicetype;
		
		dmVoiceData.dmVoiceList	vspec = voicedata.List(voicetype, elemtype, maten);
		// Slots that already hold a clip are skipped, so calling again only loads what is missing.
		for (int i = 0; i < vspec.count; ++i)
		{
			if (audio_[ivoicetype] != null && audio_[ivoicetype].Count > i && audio_[ivoicetype][i] != null)
			{
				continue;
			}

			dmVoiceData.dmVoicePath	vpath = vspec[i];
			yield return vpath.resource.Load<AudioClip>((audio, r, m)=>{
				if (audio_[ivoicetype] == null)
				{
					audio_[ivoicetype] = new List<AudioClip>();
				}
				if (audio != null)
				{
					if (r)
					{
						if (audio_[ivoicetype].Count <= i)
						{
							audio_[ivoicetype].Add(audio);
						}
						else
						{
							audio_[ivoicetype][i] = audio;
						}
					}
				}
				if (r == false)
				{
					// The callback shares the for loop's i, so setting it to count ends the loop;
					// a failed load stops the remaining clips of this type from being requested.
					i = vspec.count;
					return;
				}
			});
		}
	}

	/// <summary>
	/// ボイスを読み込む
	/// </summary>
    public IEnumerator Load(dmElementData.ElementType elemtype, dmVoiceData.Type voicetype, dmVoiceData voicedata, int maten, int voiceindex)
	{
		voiceid_		= voicedata.voiceid;
		int	 ivoicetype	= (int) voicetype;
		
		dmVoiceData.dmVoiceList	vspec = voicedata.List(voicetype, elemtype, maten);
		if (voiceindex >= vspec.count)
		{
			yield break;
		}

		if (audio_[ivoicetype] != null && audio_[ivoicetype].Count > voiceindex && audio_[ivoicetype][voiceindex] != null)
		{
			yield break;
		}

		if (audio_[ivoicetype] == null)
		{
			audio_[ivoicetype] = new List<AudioClip>();
		}
		// Pads the list with nulls up to the list count so voiceindex can be assigned in place,
		// e.g. count 3 and index 2 on an empty list gives null, null, then the clip.
		for (int i = audio_[ivoicetype].Count; i < vspec.count; ++i)
		{
			audio_[ivoicetype].Add((AudioClip)null);
		}
		yield return vspec[voiceindex].resource.Load<AudioClip>((audio, r, m)=>{
			if (audio_[ivoicetype] == null)
			{
				audio_[ivoicetype] = new List<AudioClip>();
			}
			if (audio != null)
			{
				if (r)
				{
					audio_[ivoicetype][voiceindex] = audio;
				}
			}
		});
	}

    public IEnumerator Load(string prefix, string bundle, string path, dmVoiceData.Type voicetype)
	{
		dmResourceData	resource = new dmResourceData(prefix, bundle, path);
		// Each successful load appends with no check for a clip already cached, so the slot index
		// follows call order rather than a list index.
		yield return resource.Load<AudioClip>((clip, r, m)=>{
			int	 ivoicetype	= (int) voicetype;
			if (audio_[ivoicetype] == null)
			{
				audio_[ivoicetype] = new List<AudioClip>();
			}
			if (clip != null)
			{
				if (r)
				{
					audio_[ivoicetype].Add(clip);
				}
			}
		});
	}

	/// <summary>
	/// AudioClipを開放する
	/// </summary>
	public void	ClearObject()
	{
		for (int i = 0; i < audio_.Length; ++i)
		{
			List<AudioClip>	list = audio_[i];
			if (list != null)
			{
				for (int j = 0; j < list.Count; ++j)
				{
					if (list[j] != null)
					{
						list[j].UnloadAudioData();

						// Voice paths are numbered from 1, so list slot j maps to path number j +
						// 1 when its bundle under "voice/" is released.
						dmVoiceData.dmVoicePath	vpath = new dmVoiceData.dmVoicePath(voiceid_, (dmVoiceData.Type) i, j + 1);
						dmBundleManager.Get().ClearBundle("voice/", vpath.bundle);
					}
				}
			}
		}
		// Emptying every list makes later Loads start from nothing.
		for (int i = 0; i < audio_.Length; ++i)
		{
			audio_[i] = null;
		}
	}

	//-----------------------------------------------------------
    public AudioClip GetAudioClip(dmVoiceData.Type voicetype, dmElementData.ElementType elemtype, int maten)
    {
        if (audio_[(int) voicetype] == null)
        {
            return null;
        }
        if (audio_[(int) voicetype].Count == 0)
        {
            return null;
        }

		// The range is capped by both the cached count and the type's maximum, and the int
		// Random.Range excludes its upper bound; e.g. 4 cached with a maximum of 3 picks slot 0, 1
		// or 2. A null placeholder from the index Load can be returned.
		int		max		= Mathf.Min(audio_[(int) voicetype].Count, dmVoiceData.GetMaxVoiceCount(voicetype, elemtype, maten));
		int		rand	= Random.Range(0, max);
        return audio_[(int) voicetype][rand];
    }

    public AudioClip GetAudioClip(dmVoiceData.Type voicetype, dmElementData.ElementType elemtype, int maten, int voiceindex)
    {
        if (audio_[(int) voicetype] == null)
        {
            return null;
        }
        // Returns null for an index past the list; a slot inside it may still be a null
        // placeholder.
        if (audio_[(int) voicetype].Count <= voiceindex)
        {
            return null;
        }

        return audio_[(int) voicetype][voiceindex];
    }

    public int GetVoiceCount(dmVoiceData.Type voicetype)
    {
        if (audio_[(int) voicetype] == null)
        {
            return 0;
        }

        // Counts slots, including null placeholders left by the index Load.
        return audio_[(int) voicetype].Count;
    }

    /// <summary>
    /// 文字列化。Debug用
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < audio_.Length; ++i)
        {
            dmVoiceData.Type	ivoicetype	= (dmVoiceData.Type) i;
            if (audio_[i] != null)
            {
                foreach (var a in audio_[i])
                {
                    sb.Append(ivoicetype.ToString());
                    sb.Append(":");
                    sb.Append(a.name);
                    sb.Append("(");
                    sb.Append(a.length.ToString());
                    sb.Append("s)\n");
                }
                sb.Append(ivoicetype.ToString());
                sb.Append(":sum=");
                sb.Append(audio_[i].Count.ToString());
                sb.Append("\n");
            }
            else
            {
                sb.Append(ivoicetype.ToString());
                sb.Append(":null\n");
            }
        }
        return sb.ToString();
    }

    //-----------------------------------------------------------
    /// <summary>
	/// ボリュームを取得
	/// </summary>
	static float GetVolume()
	{
		// The -1 start value marks the volume as not yet read, so PlayerPrefs is consulted on
		// first access, with 0.6 as the default.
		if (volume_ < 0)
		{
			volume_ = PlayerPrefs.GetFloat("volume/voice", 0.6f);
		}
        return volume_;
	}

	/// <summary>
	/// ボリュームを設定
	/// </summary>
	static void SetVolume(float volume)
	{
		PlayerPrefs.SetFloat("volume/voice", volume);
		PlayerPrefs.Save();
        volume_ = volume;
	}
}
