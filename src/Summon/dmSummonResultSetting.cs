/*
 * Carries a summon result into the result scene: the summon, the button used, copies of the
 * returned characters and first-time character numbers, the cap data, and the run-count
 * dictionary, which stays shared so the result screen can increment it.
 */
using Api;
using System.Collections.Generic;

namespace Summon
{
/// <summary>
/// 召喚結果遷移用の設定情報
/// </summary>
public class dmSummonResultSetting : dmSceneController.ISceneSetting
{
	private dmSummonData				summon_;	//召喚情報
	private dmSummonData.ButtonData		button_;	//実行の引数情報
	private List<dmCharacter>			characters_;//召喚したキャラクター
	private HashSet<long>				firstCharacters_;//初入手キャラ
	private dmPlayerExpandData			expand_;
	private Dictionary<string,int>		numberOfRun_;//召喚を回した回数をカウント

    public dmSummonResultSetting(dmSummonData summon, dmSummonData.ButtonData button, Api.Summon.Execute api, dmPlayerExpandData expand, Dictionary<string, int> numberOfRun)
	{
		summon_ = summon;
		button_ = button;
		// The returned characters go into a new list, so later changes to the API object's
		// collection do not reach this one.
		characters_ = new List<dmCharacter>(api.characters);
		firstCharacters_ = null;
		expand_ = expand;
		// Stored by reference; the result controller increments its entry for the summon's
		// genrecode.
		numberOfRun_ = numberOfRun;

		//初入手キャラを取得
		if(api.firstCharacters != null)
		{
			firstCharacters_ = new HashSet<long>(api.firstCharacters);
		}
		else
		{
			// Without first-time data the set is empty, so every lookup returns false instead of
			// failing.
			firstCharacters_ = new HashSet<long>();
		}
	}

	//-------------------------------------------------------
	// 遷移用インターフェイス
	//-------------------------------------------------------
	public string sceneName{ get { return "06200_summon_result"; } }
	//-------------------------------------------------------
	// 必要な情報用インターフェイス
	//-------------------------------------------------------
	public dmSummonData						summon			{ get { return summon_; } }			//召喚情報
	public dmSummonData.ButtonData			button			{ get { return button_; } }			//実行の引数情報
	public List<dmCharacter>				characters 		{ get { return characters_; } }		//召喚したキャラリスト
	public HashSet<long>					firstCharacters	{ get { return firstCharacters_; } }//初入手キャラ
	public dmPlayerExpandData				expand			{ get { return expand_; } }
	public Dictionary<string,int>			numberOfRun		{ get { return numberOfRun_; } }

	//-------------------------------------------------------
	// 関数
	//-------------------------------------------------------
	//初入手キャラかを判定
	public bool isFirstCharacter(long characterNo)
	{
		return firstCharacters_.Contains(characterNo);
	}
}
}
