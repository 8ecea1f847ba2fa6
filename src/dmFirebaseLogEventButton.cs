/*
 * Logs a Firebase Analytics event when the Button on this GameObject is clicked. Awake hooks
 * OnClickButton to the button. Each click first raises the onClick UnityEvent with this component,
 * then logs EventName with every EventParam that converts to a Parameter. Each EventParam keeps
 * its value as text and parses it by paramType. OnValidate resets values that no longer parse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Firebase.Analytics;

/// <summary>
/// ボタンクリック時にFirebaseにログを送信するコンポーネント
/// </summary>
[RequireComponent(typeof(Button))]
public class dmFirebaseLogEventButton : MonoBehaviour {
    /// <summary>
    /// ボタンを押したときに呼ばれるイベント
    /// </summary>
    [SerializeField]
    public OnClickEvent onClick = new OnClickEvent();

    /// <summary>
    /// ボタンを押したときに呼ばれるイベント
    /// </summary>
    public class OnClickEvent : UnityEngine.Events.UnityEvent<dmFirebaseLogEventButton> { }

    /// <summary>
    /// イベント名
    /// </summary>
    [SerializeField]
    public string EventName;

    /// <summary>
    /// イベントパラメータ
    /// </summary>
    [SerializeField]
    public List<EventParam> EventParams;

    /// <summary>
    /// Button(onClick)イベントでFirebaseにログを送信するパラメータ
    /// </summary>
    [System.Serializable]
    public class EventParam {
        public enum ParamType {
            kString   = 0,
            kInteger  = 1,
            kSingle   = 2,
        }

        public string paramName;
        public ParamType paramType;
        public string paramValue;

        /// <summary>
        /// パラメータが正しいか
        /// </summary>
        public bool isValidate {
            get { return !string.IsNullOrEmpty(paramName) && isValidateParam; }
        }

        public bool isValidateParam {
            get {
                switch (paramType) {
                case ParamType.kString:
                    return true;
                case ParamType.kInteger:
                    // Numeric values must parse from paramValue; for example, "12a" under kInteger
                    // fails, so MakeParam drops it and OnValidate resets it to "0".
                    int i; return int.TryParse(paramValue, out i);
                case ParamType.kSingle:
                    float f; return float.TryParse(paramValue, out f);
                default:
                    return false;
                }
            }
        }

        public string stringValue {
            get { return paramValue; }
        }
        public int intValue {
            get { return GetIntValue(); }
        }
        public float singleValue {
            get { return GetSingleValue(); }
        }

        /// <summary>
        /// パラメータタイプを変えて、初期値に戻す
        /// </summary>
        public void SetDefault(ParamType type) {
            paramType = type;
            SetDefault();
        }
        /// <summary>
        /// 初期値に戻す
        /// </summary>
        public void SetDefault() {
            switch (paramType) {
            case ParamType.kString:  paramValue = string.Empty; break;
            // Numeric types reset to "0", so the reset value passes isValidateParam.
            case ParamType.kInteger: paramValue = "0"; break;
            case ParamType.kSingle:  paramValue = "0"; break;
            }
        }

        /// <summary>
        /// Firebase.Analytics.Parameterに変換する
        /// </summary>
        public Parameter MakeParam() {
            // A null result tells OnClickButton to leave this parameter out, for example when
            // paramName is empty.
            if(!isValidate) return null;

            switch(paramType) {
            case ParamType.kString:  return new Parameter( paramName, stringValue );
            // The values are widened to long and double to match the numeric Parameter
            // constructors.
            case ParamType.kInteger: return new Parameter( paramName, (long)intValue );
            case ParamType.kSingle:  return new Parameter( paramName, (double)singleValue );
            default:                 return null;
            }
        }

        private int GetIntValue() {
            int value = 0;
            // Falls back to 0 rather than throwing, so intValue can be read even when the text is
            // invalid.
            if (!int.TryParse(paramValue, out value)) value = 0;
            return value;
        }
        private float GetSingleValue() {
            float value = 0;
            if (!float.TryParse(paramValue, out value)) value = 0;
            return value;
        }
    }

    private void Awake() {
        var button = GetComponent<Button>();
        if(button != null) {
            button.onClick.AddListener( OnClickButton );
        }
    }

    private void OnClickButton() {
        // Send a message on push
        
        onClick.Invoke( this );
        

        // The UnityEvent above fires even without an event name; only the logging is skipped.
        if (string.IsNullOrEmpty(EventName)) return;
        // Param有無返信分岐
        if (EventParams.Count > 0) {
            List<Parameter> param_list = new List<Parameter>();
            Parameter temp = null;
            for (int i = 0; i < EventParams.Count; i++) {
                if ((temp = EventParams[i].MakeParam()) != null) {
                    param_list.Add(temp);
                }
            }
            // If every parameter was invalid, the event is still logged, with an empty parameter
            // array.
            FirebaseAnalytics.LogEvent(EventName, param_list.ToArray());
        } else FirebaseAnalytics.LogEvent(EventName);
    }

    /// <summary>
    /// Unity calls this in the editor when Inspector values change; for example, a param switched
    /// to kInteger while it holds text goes back to "0".
    /// </summary>
    private void OnValidate() {
        // 不正な値のParamを初期値に戻す
        foreach (EventParam ep in EventParams) {
            if(!ep.isValidateParam) {
                ep.SetDefault();
            }
        }
    }
}
