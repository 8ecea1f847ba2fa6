using System;
using System.Collections;
using System.Linq;
using Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // What the job tests share: the prefabs that the project's Resources would hold, a way to follow a
    // call to its error callback (CallApi then waits on a dialog nobody closes), and the requests the server saw.
    static class JobKit
    {
        // A fresh frame world with a Canvas, the confirm dialog, the SE and BGM players (two sources, as the
        // prefab has). Shared singletons that pointed at the old objects make their own again.
        public static void Engine()
        {
            PlayerLoopRunner.Reset();
            new GameObject("Canvas");
            GameObject confirm = new GameObject("ConfirmDialog");
            confirm.AddComponent<dmConfirmDialog>();
            Resources.Add("ConfirmDialog", confirm);
            GameObject se = new GameObject("SE");
            se.AddComponent<AudioSource>();
            se.AddComponent<dmSe>();
            Resources.Add("SE", se);
            GameObject bgm = new GameObject("BGM");
            bgm.AddComponent<AudioSource>();
            bgm.AddComponent<AudioSource>();
            bgm.AddComponent<dmBGM>();
            Resources.Add("BGM", bgm);
        }

        // A time that far from now, as the server writes times.
        public static string In(TimeSpan t) { return DateTime.Now.Add(t).ToString("yyyy-MM-ddTHH:mm:sszzz"); }

        public static T Add<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        // A button as a prefab holds it: with the image that is its target graphic.
        public static Button NewButton(string name)
        {
            Button b = Add<Button>(name);
            b.gameObject.AddComponent<Image>();
            return b;
        }

        // Steps frames until done (bounded); the server stand-in answers at once, so frames suffice.
        public static void Until(Func<bool> done, string what)
        {
            Assert.True(PlayerLoopRunner.RunUntil(done, 30f), what);
        }

        // Sends one request and stops at its first callback. Gives the status of the error callback, or null
        // when the request succeeded. The host (and the dialog sequence CallApi started) goes away after.
        public static Status? CallToError<T>(T api) where T : ApiInterface
        {
            GameWorld.Sent sent = GameWorld.Send(api);
            Until(() => sent.ended, "no callback from CallApi");
            UnityEngine.Object.DestroyImmediate(sent.host);
            return sent.error;
        }

        // The messages of the confirm dialogs now open (not the prefab).
        public static string[] ConfirmMessages()
        {
            return UnityEngine.Object.FindObjectsOfType<dmConfirmDialog>()
                .Select(d => (string)RuleData.Get(d, "message_")).Where(m => m != null).ToArray();
        }

        // The confirm dialogs now open and not yet closed (not the prefab).
        public static dmConfirmDialog[] OpenConfirms()
        {
            return UnityEngine.Object.FindObjectsOfType<dmConfirmDialog>().Where(d => !d.closed && RuleData.Get(d, "message_") != null).ToArray();
        }

        // The last request the server saw for a path ("POST /api/refund {...}"), or null.
        public static string Request(string path)
        {
            lock (GameWorld.Server.requests)
            {
                return GameWorld.Server.requests.LastOrDefault(r => r.Split(' ')[1] == path);
            }
        }

        public static string[] Paths()
        {
            return JobRequests.PathsOf(GameWorld.Server);
        }

        public static void Run(IEnumerator routine)
        {
            GameWorld.Run(routine);
        }
    }
}
