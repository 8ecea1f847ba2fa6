/*
 * Collects game-wide constants and the cache-file helpers built on the persistent cache folder.
 * LoadParams walks the spec files one after another as a coroutine, reports progress after each
 * file and gives a single overall result at the end. Four level-up tables are rewritten from
 * nested JSON arrays into comma-separated text before caching, while the other files load through
 * dmLoadSpec directly. The table accessors forward to the data classes' own static getters, except
 * for the training and sell tables, which are created here on first request and then reused.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;


/// <summary>
/// スペックパラメータ
/// </summary>
public class dmParams
{
    public const int MaxLevel = 100;                    // 発見進化済みキャラの最大レベル

    public const int MaxRarity = 6;                     // キャラの最大レアリティ
    public const int ConfirmRarity = 4;                 // 「発見・進化」に関わるレアリティ

    public const int MaxMaten = 4;                      // 天覇獣の最大天元段階

    public const int MaxPlayerLevel = 100;              // プレイヤーの最大レベル

    public const int MaxCharaSkillLevel = 10;           // エレメントスキルの最大レベル
    public const int ActiveSkillBonus1Level = 5;        // エレメントスキル1つめのボーナスが適用されるレベル
    public const int ActiveSkillBonus2Level = 10;       // エレメントスキル2つめのボーナスが適用されるレベル
    public const int MaxMasterSkillLevel = 100;         // マスタースキルの最大レベル

    /// <summary>
    /// Example: with one point every 300 seconds, regaining 10 stamina takes 3000 seconds, or 50
    /// minutes.
    /// </summary>
    public const int StaminaRecoverTime = 5 * 60;       // スタミナ回復時間（秒）
    public const int StaminaRecoverValue = 1;           // スタミナ回復量（５分に１回復）

    public const int MaxDeckSetSize = 10;               // セット可能なデッキの最大数

    public const int CharacterNo2LimitBreakSeed = 100000;      // キャラクターNoからリミットブレイクキャラクターを算出するシード
    public const int MaxExpandSize = 200;               // 倉庫拡張最大数
    /// <summary>
    /// At 10 per step, a limit of 200 allows at most 20 expansion steps.
    /// </summary>
    public const int ExpandStoneUnit = 10;              // 倉庫拡張単位（10人）
    public const int ExpandRatioByStone = 5;            // 石での拡張費用基準（ゴッドランク同士の20000+5000（10人分）で基準１）

    public const string ClientUpdateMessage = "クライアントが更新されました\nストアから最新版をインストールしてください";

    /// <summary>
    /// Each short and long name is an alias for the same value, and the values run from 1 through
    /// 5.
    /// </summary>
    public class Rarity
    {
        public const int C = 1;
        public const int Common = C;
        public const int U = 2;
        public const int Uncommon = U;
        public const int R = 3;
        public const int Rare = R;
        public const int SR = 4;
        public const int SpecialRare = SR;
        public const int SSR = 5;
        public const int SuperSupecialRare = SSR;
    }

    /// <summary>
    /// カードサイズ
    /// </summary>
    public static readonly Vector2 CardSpriteSize = new Vector2(555, 986);

    /// <summary>
    /// Root folder for every relative cache path used by these helpers, fixed when the class is
    /// first initialized.
    /// </summary>
    static string CachePath_ = Application.persistentDataPath + "/dmdata";
    static dmTrainingExpTable trainingExpTable_ = null;
    static dmSellCharaTable sellCharaTable_ = null;

    public dmParams()
    {
    }

    /// <summary>
    /// キャッシュ場所
    /// </summary>
    public static string CachePath
    {
        get { return CachePath_; }
    }

    /// <summary>
    /// キャッシュファイル存在
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool CacheFileExists(string path)
    {
        // path is appended as is, so it must start with a separator; for example, "/spec/x"
        // resolves to the dmdata folder plus /spec/x.
        return File.Exists(CachePath + path);
    }

    /// <summary>
    /// キャッシュファイル削除
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool CacheFileRemove(string path)
    {
        // Returns false without deleting anything when the file is missing, and true only after
        // File.Delete returns.
        if (!CacheFileExists(path))
        {
            return false;
        }
        File.Delete(CachePath + path);
        return true;
    }

    /// <summary>
    /// パラメータを読み込む
    /// </summary>
    /// <param name="call"></param>
    /// <returns></returns>
    public static IEnumerator LoadParams(Action<bool> call, Action progressCall = null)
    {
        Debug.Log("LoadParams at " + Time.realtimeSinceStartup);
        bool result = true;
        // Files load in a fixed order, each awaited before the next begins, and a failure does not
        // stop the sequence.
        yield return LoadParamToCsv("levelup-0early.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-0early";
                // Each failure clears result and overwrites the error message, so after several
                // failures the message names the last one that failed.
                result = false;
            }
        });
        // progressCall runs after each of the first thirteen files but not after the fourteenth,
        // which reports only through call.
        if(progressCall != null)
        {
            progressCall();
        }
        yield return LoadParamToCsv("levelup-1normal.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-1normal";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParamToCsv("levelup-2slowly.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-2slowly";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParamToCsv("levelup-3enemy.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-3enemy";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-daemon.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-daemon";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-monster.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-monster";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-gimmick.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-gimmick";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-masterskill.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-masterskill";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-player.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-player";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("levelup-skill.json", (bool r) => {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "levelup-skill";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("limitbreak.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "limitbreak";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("maten.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "maten";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("sell_chara.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "sell_chara";
                result = false;
            }
        });
        if (progressCall != null)
        {
            progressCall();
        }
        yield return LoadParam("training_exp.json", (bool r) =>
        {
            if (!r)
            {
                dmPlayer.Instance.errorMessage = "training_exp";
                result = false;
            }
        });
        // call receives true only if all fourteen loads succeeded.
        if (call != null)
        {
            call(result);
        }
    }

    /// <summary>
    /// パラメータのチェック
    /// </summary>
    public static void CheckParams()
    {
        dmLevelupParamData.CheckParams();
    }

    public static bool LoadFromCache(string path, out string text)
    {
        text = null;
        // Looks up the cache entry by file name alone under /spec, so "levelup-0early.json" reads
        // /spec/levelup-0early, the same name that LoadParamToCsv writes.
        return dmCrypt.LoadFromFile("/spec/" + Path.GetFileNameWithoutExtension(path), out text);
    }

    /// <summary>
    /// キャラクターの進化テーブルを返す
    /// </summary>
    /// <param name="elemtype"></param>
    /// <returns></returns>
    public static dmLevelupExpDataSet<dmLevelupExpData> CharaExpTable(dmElementData.ElementType elemtype)
    {
        return dmLevelupExpDataSet<dmLevelupExpData>.CharaExpTable(elemtype);
    }

    /// <summary>
    /// マスタースキルの経験値テーブルを返す
    /// </summary>
    /// <returns></returns>
    public static dmLevelupExpDataSet<dmLevelupExpData> MasterSkillExpTable()
    {
        return dmLevelupExpDataSet<dmLevelupExpData>.MasterSkillExpTable();
    }

    /// <summary>
    /// プレイヤーの進化テーブルを返す
    /// </summary>
    /// <returns></returns>
    public static dmLevelupExpDataSet<dmLevelupPlayerData> PlayerTable()
    {
        return dmLevelupExpDataSet<dmLevelupPlayerData>.PlayerTable();
    }

    /// <summary>
    /// キャラクターの覚醒必要MASOを返す
    /// </summary>
    /// <returns></returns>
    public static dmMasoTableData CharaSkillTable()
    {
        return dmMasoTableData.CharaSkillTable();
    }

    /// <summary>
    /// キャラクターのリミットブレイクMASOを返す
    /// </summary>
    /// <returns></returns>
    public static dmMasoTableData.MasoTable LimitBreakTable()
    {
        return dmMasoTableData.LimitBreakTable();
    }

    /// <summary>
    /// 天覇獣の天元突破MASOを返す
    /// </summary>
    /// <returns></returns>
    public static dmMasoTableData MatenTable()
    {
        return dmMasoTableData.MatenTable();
    }

    /// <summary>
    /// 経験値上昇アイテムによる上昇量を返す
    /// </summary>
    /// <returns></returns>
    public static dmTrainingExpTable TrainingExpTable()
    {
        // Created on first request and reused afterwards; SellCharaTable follows the same rule.
        if (trainingExpTable_ == null)
        {
            trainingExpTable_ = new dmTrainingExpTable();
        }
        return trainingExpTable_;
    }

    /// <summary>
    /// 売却額テーブル
    /// </summary>
    /// <returns></returns>
    public static dmSellCharaTable SellCharaTable()
    {
        if (sellCharaTable_ == null)
        {
            sellCharaTable_ = new dmSellCharaTable();
        }
        return sellCharaTable_;
    }

    //----------------
    // スペック取得
    //----------------
    static IEnumerator LoadParam(string path, Action<bool> call)
    {
        dmLoadSpec loader = new dmLoadSpec(path);
        yield return loader.Load();
        // Passes on only the loader's success flag; any caching is left to dmLoadSpec.
        if (call != null)
        {
            call(loader.success);
        }
    }

    //------------------------
    // CSVからJSON文字列作成
    //------------------------
    static IEnumerator LoadParamToCsv(string path, Action<bool> call)
    {
        dmLoadSpecNoSaveCache loader = new dmLoadSpecNoSaveCache(path);
        yield return loader.Load();
        // Stops early when the download failed or the loader reports that it used its cache; call
        // then receives the loader's success flag, so a successful cache hit reports true.
        if (!loader.success || loader.usecache)
        {
            if (call != null)
            {
                call(loader.success);
            }
            yield break;
        }   // 非同期読み込みできなかった or キャッシュが使われた場合は戻る

        string name = Path.GetFileNameWithoutExtension(path);
        JSONObject json = new JSONObject(loader.data, -2, false, false);
        // Unwraps an optional top-level field named after the file, for example {"levelup-0early":
        // [...]}.
        if (json.IsObject && json.HasField(name))
        {
            json = json[name];
        }
        // Nothing is written when the result is not an array, so any earlier cache file remains.
        if (!json.IsArray)
        {   // 先頭のフィールド名を取ってもJsonとして認識できない場合は書き込みをしていない
            Debug.Log("LOAD FAILED:/spec/" + path + "\n" + json.ToString());
            if (call != null)
            {
                call(false);
            }
            yield break;
        }
        StringBuilder sb = new StringBuilder();
        // Each inner array becomes one line of comma-separated numbers read from the entries' f
        // field; for example, [[1,10],[2,25]] becomes "1,10", a newline, then "2,25".
        foreach (JSONObject line in json.list)
        {
            bool first = true;
            // Newlines go only between rows, so the text has no trailing line break.
            if(sb.Length > 0)
            {
                sb.Append("\n");
            }
            foreach(JSONObject v in line.list)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                }
                sb.Append(v.f);
            }
        }
        // The CSV text is cached under the extension-less name, and only a successful write marks
        // the spec as cached.
        if (dmCrypt.WriteToFile("/spec/" + name, sb.ToString()))
        {
            dmLoadSpec.SetSpecCache(name);
            if (call != null)
            {
                call(true);
            }
        }
        else
        {
            Debug.Log("WRITE FAILED:/spec/" + name);
            if (call != null)
            {
                call(false);
            }
        }
    }
}
