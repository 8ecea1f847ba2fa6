// Stand-in for Utage's AdvEngine (the scenario engine) and the parts of it the game reaches: config, parameters,
// data manager and scenario player. No scenario is played: booting finishes at once, and JumpScenario ends the
// scenario, so the caller's flow goes on. See README.md.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class AdvEngine : MonoBehaviour
    {
        readonly AdvConfig config = new AdvConfig();
        readonly AdvParamManager param = new AdvParamManager();
        readonly AdvDataManager dataManager = new AdvDataManager();
        readonly AdvScenarioPlayer scenarioPlayer = new AdvScenarioPlayer();

        public AdvConfig Config { get { return config; } }
        public AdvParamManager Param { get { return param; } }
        public AdvDataManager DataManager { get { return dataManager; } }
        public AdvScenarioPlayer ScenarioPlayer { get { return scenarioPlayer; } }

        public bool IsLoading { get; private set; }
        public bool IsEndScenario { get; private set; }

        public void BootFromExportData(AdvImportScenarios scenarios, string resourceDir)
        {
            IsLoading = false;
        }

        public void JumpScenario(string label)
        {
            IsEndScenario = true;
        }

        /// <summary>
        /// Empty in this stub, so a paused scenario is not resumed; in Utage this resumes the
        /// scenario.
        /// </summary>
        public void ResumeScenario()
        {
        }

        public void EndScenario()
        {
            IsEndScenario = true;
        }
    }

    public class AdvConfig
    {
        public float BgmVolume { get; set; } = 1.0f;
        public float SeVolume { get; set; } = 1.0f;
        public float VoiceVolume { get; set; } = 1.0f;
    }

    public class AdvScenarioPlayer
    {
        /// <summary>
        /// Empty in this stub, so nothing is paused; Utage's scenario player pauses the running
        /// scenario here.
        /// </summary>
        public void Pause()
        {
        }
    }

    /// <summary>The scenario variables by name.</summary>
    public class AdvParamManager
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetParameter(string key, object value)
        {
            values[key] = value;
        }

        public object GetParameter(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public bool TryGetParameter(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        /// <summary>Sets only a variable that exists.</summary>
        public bool TrySetParameter(string key, object value)
        {
            if (!values.ContainsKey(key)) return false;
            values[key] = value;
            return true;
        }
    }

    public class AdvDataManager
    {
        public AdvSettingDataManager SettingDataManager { get; } = new AdvSettingDataManager();
    }

    public class AdvSettingDataManager
    {
        public AdvCharacterSetting CharacterSetting { get; } = new AdvCharacterSetting();
    }

    public class AdvCharacterSetting
    {
        public List<AdvCharacterSettingData> List { get; } = new List<AdvCharacterSettingData>();
    }

    public class AdvCharacterSettingData
    {
        public string Name { get; set; }
    }
}
