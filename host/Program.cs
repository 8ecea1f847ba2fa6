// Host example: plays the engine's part for the game's first scenes, headless, and nothing more. It sets the data
// folder, starts the server stand-in (stubs/Server), builds the prefabs and scene roots that the project's assets
// and built-in scenes hold (splash, title, transit, download), plays the player's taps, and runs the player loop
// until the title flow asks for a scene outside those built-in ones (the main menu) or a bound of game time passes.
// Usage: dotnet run --project host [data folder] [seconds]
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using Title;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static readonly string[] TitleScenes = { "00000_splash", "00100_title", "00000_transit_scene", "00300_download" };

    static int Main(string[] args)
    {
        string data = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "game-host-data");
        float bound = args.Length > 1 ? float.Parse(args[1]) : 60f;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        Console.WriteLine("[host] data folder: " + data);

        using (var server = new GameServer())
        {
            // Prefabs of the project's Resources folder and of the title scene.
            Resources.Add("SceneChanger", new GameObject("SceneChanger", typeof(dmSceneChanger)));
            Resources.Add("SE", new GameObject("SE", typeof(dmSe), typeof(AudioSource)));
            Resources.Add("BGM", new GameObject("BGM", typeof(dmBGM), typeof(AudioSource), typeof(AudioSource)));
            dmTermOfServiceDialog terms = TermsPrefab();

            // The root objects of each built-in scene, made when the scene loads.
            string next = null;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine("[host] scene loaded: " + scene.name);
                new GameObject("Canvas");
                switch (scene.name)
                {
                case "00000_transit_scene":
                    string target = dmSceneController.Instance.sceneName;
                    if (!TitleScenes.Contains(target)) { next = target; break; }
                    new GameObject("TransitScene", typeof(dmTransitScene));
                    break;
                case "00100_title":
                    new GameObject("Title").AddComponent<dmTitleController>().TermOfServicePrefab = terms;
                    break;
                case "00300_download":
                    DownloadRoot();
                    break;
                }
            };

            // 00000_splash, the first scene. It asks for the title itself only when /ver.dat matches this build;
            // otherwise the build's next scene, the title, follows.
            new GameObject("Canvas");
            new GameObject("Splash", typeof(dmSplashController));
            Console.WriteLine("[host] /ver.dat written: " + dmParams.CacheFileExists("/ver.dat"));
            if (!PlayerLoopRunner.RunUntil(() => SceneManager.loadRequests.Count > 0, 1f))
            {
                SceneManager.LoadScene("00100_title");
            }

            // Frames at the engine's pace (one Step per frameTime of real time), so that downloads and worker
            // threads get the time they would have in a running game.
            var clock = Stopwatch.StartNew();
            while (next == null && Time.unscaledTime < bound)
            {
                // The player taps the title screen and, on a first start, agrees to the terms.
                var title = UnityEngine.Object.FindObjectOfType<dmTitleController>();
                if (title != null) { title.OnClickStart(); }
                var canvas = GameObject.Find("Canvas");
                var dialog = canvas == null ? null : canvas.GetComponentInChildren<dmTermOfServiceDialog>();
                if (dialog != null && dialog.ApplyButton.interactable)
                {
                    Console.WriteLine("[host] the player agrees to the terms of service");
                    dialog.ApplyButton.OnPointerClick(new PointerEventData(null));
                }
                PlayerLoopRunner.Step();
                Thread.Sleep(Math.Max(0, (int)(Time.unscaledTime * 1000 - clock.ElapsedMilliseconds)));
            }

            Console.WriteLine("[host] scenes asked for: " + string.Join(" -> ", SceneManager.loadRequests));
            Console.WriteLine("[host] next scene after the title flow: " + (next ?? "(none within " + bound + " s)"));
            Console.WriteLine("[host] session: " + (dmPlayer.Instance.session ?? "(none)") + ", specs loaded: " + dmPlayer.Instance.loadspec
                + ", player error: " + dmPlayer.Instance.error);
            var asked = server.requests.Select(r => r.Split(' ')[0] + " " + r.Split(' ')[1]).ToList();
            Console.WriteLine("[host] api calls: " + string.Join(", ", asked.Where(r => r.Contains(" /api/"))));
            Console.WriteLine("[host] spec files: " + asked.Count(r => r.Contains(" /spec/")) + ", asset files: " + asked.Count(r => r.Contains(" /assets/")));
            return next != null ? 0 : 1;
        }
    }

    // The terms dialog prefab: its parts are children, so that a copy refers to its own parts.
    static dmTermOfServiceDialog TermsPrefab()
    {
        var root = new GameObject("TermOfServiceDialog");
        var dialog = root.AddComponent<dmTermOfServiceDialog>();
        dialog.ScrollRect = Part<ScrollRect>(root, "ScrollRect");
        dialog.Contents = Part<RectTransform>(dialog.ScrollRect.gameObject, "Contents");
        dialog.MessageBody = Part<TextMeshProUGUI>(dialog.Contents.gameObject, "MessageBody");
        dialog.TermOfServiceButton = Part<Button>(root, "TermOfServiceButton");
        dialog.PrivacyPolycyButton = Part<Button>(root, "PrivacyPolicyButton");
        dialog.ApplyButton = Part<Button>(root, "ApplyButton");
        dialog.ApplyButton.interactable = false;
        Resources.Add("Title/TermOfServiceDialog", root);
        return dialog;
    }

    // The download scene's root with its screen parts.
    static void DownloadRoot()
    {
        var root = new GameObject("Download");
        var tips = root.AddComponent<dmDownloadTips>();
        tips.TipsWindow = new GameObject("TipsWindow");
        tips.TipsAnimator = tips.TipsWindow.AddComponent<Animator>();
        tips.TitleText = Part<TextMeshProUGUI>(root, "TitleText");
        tips.FullText = Part<TextMeshProUGUI>(root, "FullText");
        tips.HalfText = Part<TextMeshProUGUI>(root, "HalfText");
        tips.ScreenShotImage = Part<Image>(root, "ScreenShotImage");
        tips.ProgressBarImage = Part<RectTransform>(root, "ProgressBar");
        tips.ProgressPercentText = Part<TextMeshProUGUI>(root, "ProgressPercentText");
        tips.LoadingParts = Part<dmLoadingParts>(root, "LoadingParts");
        tips.DebugDownloadFiles = Part<RectTransform>(root, "DebugDownloadFiles").gameObject;
        tips.SpecDownloadProgressText = Part<TextMeshProUGUI>(root, "SpecDownloadProgressText");
    }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        if (typeof(Selectable).IsAssignableFrom(typeof(T))) { go.AddComponent<Image>(); }
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
