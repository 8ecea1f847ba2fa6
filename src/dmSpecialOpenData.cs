#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

using System;
using UnityEngine;

// スペシャルイベント開始終了時刻
public class dmSpecialOpenData : JsonTool.IJsonConvetable 
{
	dmSpecialEventData spec_ = null;

	public dmSpecialOpenData()
	{

	}

	public string specialId
	{
		get;
		private set;
	}

	public string specialModel
	{
		get;
		private set;
	}

	public DateTime startAt
	{
		get;
		private set;
	}

	public DateTime endAt
	{
		get;
		private set;
	}

	public dmSpecialEventData spec
	{
		get
		{
			if (spec_ == null) {
				spec_ = dmSpecialEventDataSet.Find(specialModel);
			}
			return spec_;
		}
	}


	public bool isOpening
	{
		get
		{
			return startAt <= DateTime.Now && DateTime.Now <= endAt;
		}
	}


	public void MoveToSpecialEventScene(string specialId, string specialModel)
	{
		if (spec == null) {
			return;
		}
		switch (spec.rewardScene) {
		case "mission":
			dmSceneController.Instance.LoadScene(new MyRoom.dmMissionSetting(MyRoom.dmMissionSetting.Tab.Event));
			break;

		case "itemlize":
			dmSceneController.Instance.LoadScene(new Atelier.dmAlchemySetting());
			break;

		case "SPitemlize":
			dmSceneController.Instance.LoadScene(new dmSpecialItemlizeSetting(specialId, specialModel));
			break;

		default:
			dmSceneController.Instance.LoadScene(spec.rewardScene);
			break;
		}
	}


    /// <summary>
    /// jsonから読み込む
    /// </summary>
    public bool Parse(JSONObject json)
	{
		if (!json.IsObject) {
			return JsonTool.Log("dmSpecialOpenData broken:" + json.ToString());
		}

		if (!json.HasField("specialId")) {
			return JsonTool.Log("dmSpecialOpenData.specialId lost:" + json.ToString());
		}
		if (!json.HasField("specialModel")) {
			return JsonTool.Log("dmSpecialOpenData.specialModel lost:" + json.ToString());
		}
		if (!json.HasField("startAt")) {
			return JsonTool.Log("dmSpecialOpenData.startAt lost:" + json.ToString());
		}
		if (!json.HasField("endAt")) {
			return JsonTool.Log("dmSpecialOpenData.endAt lost:" + json.ToString());
		}

		string _specialId = null;
		string _specialModel = null;
		string _startAt = null;
		string _endAt = null;
		if (!json.GetField(ref _specialId, "specialId", null)) {
			return JsonTool.Log("dmSpecialOpenData.specialId broken:" + json.ToString());
		}
		if (!json.GetField(ref _specialModel, "specialModel", null)) {
			return JsonTool.Log("dmSpecialOpenData.specialModel broken:" + json.ToString());
		}
		if (!json.GetField(ref _startAt, "startAt", null)) {
			return JsonTool.Log("dmSpecialOpenData.startAt broken:" + json.ToString());
		}
		if (!json.GetField(ref _endAt, "endAt", null)) {
			return JsonTool.Log("dmSpecialOpenData.endAt broken:" + json.ToString());
		}

		DateTime _dt_start, _dt_end;
		if (!TimeFormatter.TryParse(_startAt, out _dt_start)) {
			return JsonTool.Log("dmSpecialOpenData.startAt NotTime:" + json.ToString());
		}
		if (!TimeFormatter.TryParse(_endAt, out _dt_end)) {
			return JsonTool.Log("dmSpecialOpenData.endAt NotTime:" + json.ToString());
		}

		this.specialId = _specialId;
		this.specialModel = _specialModel;
		this.startAt = _dt_start;
		this.endAt = _dt_end;

		Debug.LogFormat("specialId:{0}, specialModel:{1}, startAt:{2}, endAt:{3}", 
			_specialId, 
			_specialModel,
			startAt.ToLongTimeString(),
			endAt.ToLongTimeString()
		);

		return true;
	}

	/// <summary>
	/// jsonに書き出す
	/// </summary>
	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("specialId", this.specialId);
		writer.Write("specialModel", this.specialModel);
		writer.Write("startAt", TimeFormatter.LocalTimeString(startAt));
		writer.Write("endAt", TimeFormatter.LocalTimeString(endAt));
		writer.EndObject();
	}
}
