/*
 * Plays a character's voice line on the attached AudioSource while a dmVoiceScriptData coroutine
 * updates the character's displayed texture. Start can auto-play a line picked by element and
 * situation numbers. The Play overloads fetch the AudioSource if needed and apply dmVoice.volume.
 * They then stop any running routine, hide LoadingParts and start the chosen script's Play
 * coroutine. That coroutine gets the draw function from GetDrawTextureFunction and OnFinish, which
 * passes the finished script on to the public onFinish event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// セリフアニメ管理
/// 
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class dmVoiceScript : MonoBehaviour
{
	public class FinishEvent : UnityEngine.Events.UnityEvent<dmVoiceScriptData> {}
	public UnityEngine.UI.Image				CharaImage;					// 表示用のImageコンポーネント
	public SpriteRenderer					SpriteRenderer;				// 表示用のSpriteRendererコンポーネント (SpriteRenerer、CharaImageどちらかに設定する)
	public int								elementNo;					// 属性番号 (awakeOnLoadがtrue時に使用)
	public dmVoiceData.Type					situation;					// セリフ条件 (playAtStart時に使用)
	public int								situationNo;				// セリフ番号 (awakeOnLoadがtrue時に使用)
	public bool								awakeOnLoad;				// Start時に再生するかどうか
	public GameObject						LoadingParts;               // 再生中ローディング表示
	AudioSource								audioSource_;				// audioSourceコンポーネント 
	private Coroutine						playingRoutine_;			// 再生中コルーチンの格納先
	public FinishEvent						onFinish = new FinishEvent();
	public AudioSource						audioSource
	{
		get { return audioSource_; }
	}

	void Start()
	{
		audioSource_ = GetComponent<AudioSource>();

		// ボイス音量設定
		audioSource_.volume = dmVoice.volume;

		// Auto-play runs only when both numbers are positive; situationNo is 1-based, so a
		// situationNo of 1 selects vl[0].
		if (awakeOnLoad && elementNo > 0 && situationNo > 0)
		{
			dmElementData ed = dmElementDataSet.Get().Find(elementNo);
			dmVoiceData.dmVoiceList vl = ed.voices.List(situation, ed.type, 4);
			dmVoiceData.dmVoicePath vp = vl[situationNo - 1];
			dmVoiceScriptData vs = vp.voicescript;
			playingRoutine_ = StartCoroutine(vs.Play(GetDrawTextureFunction(), audioSource_, LoadingParts, OnFinish));
		}
	}

	public void Play(dmCharacter chara, dmVoiceData.Type situation)
	{
		// Play may be called before Start has run, so the AudioSource is also fetched here.
		if(audioSource_ == null)
		{
			audioSource_ = GetComponent<AudioSource>();

			// ボイス音量設定
			audioSource_.volume = dmVoice.volume;
		}
		// Only one routine runs at a time, and the stopped one does not resume, so LoadingParts is
		// hidden here in case it was showing.
		if(playingRoutine_ != null)
		{
			StopCoroutine(playingRoutine_);
			if(LoadingParts != null) LoadingParts.SetActive(false);
		}
		
		// Picks a random voice for the situation using the character's element type and maten.
		dmVoiceData.dmVoicePath voice = chara.elem.voices.Random(situation, chara.elem.type, chara.maten);
		dmVoiceScriptData vs = voice.voicescript;
		playingRoutine_ = StartCoroutine(vs.Play(GetDrawTextureFunction(), audioSource_, LoadingParts, OnFinish));
	}
	
	public void Play(string voiceid, dmElementData.ElementType elemtype, int maten, dmVoiceData.Type situation)
	{
		if(audioSource_ == null)
		{
			audioSource_ = GetComponent<AudioSource>();

			// ボイス音量設定
			audioSource_.volume = dmVoice.volume;
		}
		if(playingRoutine_ != null)
		{
			StopCoroutine(playingRoutine_);
			if(LoadingParts != null) LoadingParts.SetActive(false);
		}

		// Voice data is built from the id on every call rather than taken from an existing
		// element.
		dmVoiceData vd = new dmVoiceData(voiceid);

		dmVoiceData.dmVoicePath voice = vd.Random(situation, elemtype, maten);

		dmVoiceScriptData vs = voice.voicescript;
		playingRoutine_ = StartCoroutine(vs.Play(GetDrawTextureFunction(), audioSource_, LoadingParts, OnFinish));
	}

	public void Play(dmVoiceScriptData voicescript)
	{
		if (audioSource_ == null)
		{
			audioSource_ = GetComponent<AudioSource>();

			// ボイス音量設定
			audioSource_.volume = dmVoice.volume;
		}
		if (playingRoutine_ != null)
		{
			StopCoroutine(playingRoutine_);
			if (LoadingParts != null) LoadingParts.SetActive(false);
		}

		playingRoutine_ = StartCoroutine(voicescript.Play(GetDrawTextureFunction(), audioSource_, LoadingParts, OnFinish));
	}

	// テクスチャ描画
	private void DrawTextureImage(Texture2D texture)
	{
		// The sprite covers the whole texture with a centred pivot, and a new Sprite is created on
		// each call.
		Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		CharaImage.sprite = sprite;
	}

	private void DrawTextureSprite(Texture2D texture)
	{
		Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		SpriteRenderer.sprite = sprite;
	}

	/// <summary>
	/// Used when neither display target is set, so audio still plays with nothing drawn.
	/// </summary>
	private void DrawTextureNull(Texture2D texture)
	{

	}

	// 表示テクスチャ用の関数を選択
	private dmVoiceScriptData.DrawTexture GetDrawTextureFunction()
	{
		// CharaImage takes precedence if both display targets are assigned.
		if (CharaImage != null)
		{
			return DrawTextureImage;
		}

		if (SpriteRenderer != null)
		{
			return DrawTextureSprite;
		}

		return DrawTextureNull;

	}

	// 再生が終了したら
	private void OnFinish(dmVoiceScriptData voicescript)
    {
        onFinish.Invoke(voicescript);
    }
}
