using System;
using System.Collections;
using Api;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The world the job tests share: one server stand-in (its data folder, on a free port of this machine) and a
    // player signed in with the spec tables loaded, through dmPlayer.RunDummyLoad as the game's screens call it.
    static class GameWorld
    {
        public class Host : MonoBehaviour { }

        public static GameServer Server;
        static string prefix;

        // Points the network config at the server (other tests may have moved it) and loads the world once.
        public static void Ensure()
        {
            PlayerLoopRunner.Step();   // a scene load another test asked for happens now, not under this test's hosts
            if (Server == null)
            {
                prefix = FreePrefix();
                Server = new GameServer(prefix, DataPath());
            }
            Server.ClearReplies();
            var net = Config.Get().networkConfig;
            net.apiURL = prefix + "api";
            net.specURL = prefix + "spec";
            net.assetURL = prefix + "assets";
            net.siteURL = prefix + "site";
            Run(dmPlayer.Instance.RunDummyLoad(null), 120f);
            Assert.True(dmPlayer.Instance.loadspec);
        }

        // The address of a free port of this machine, for a server stand-in of its own.
        public static string FreePrefix()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string free = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return free;
        }

        // stubs/Server/data of this checkout, wherever the build output is.
        static string DataPath([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "..", "stubs", "Server", "data"));
        }

        // Runs a coroutine on a fresh behaviour through the player loop until it ends.
        public static void Run(IEnumerator routine, float seconds = 30f)
        {
            Until(Start(routine), seconds, "the coroutine did not end");
        }

        // Starts a coroutine on a fresh behaviour; the answer tells whether it has ended.
        public static Func<bool> Start(IEnumerator routine)
        {
            bool done = false;
            new GameObject("test host").AddComponent<Host>().StartCoroutine(Then(routine, () => done = true));
            return () => done;
        }

        // Steps frames until done, bounded by the wall clock: some loads parse on a worker thread while the frames go on.
        static void Until(Func<bool> done, float seconds, string what)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                PlayerLoopRunner.Step();
            }
            Assert.True(done(), what);
        }

        static IEnumerator Then(IEnumerator routine, Action end)
        {
            yield return routine;
            end();
        }

        // Sends one request through CallApi and stops at its first callback: the status of a success, or null when
        // the error callback came (CallApi's error sequence then waits on dialogs nobody closes).
        public static Status? Call<T>(T api) where T : ApiInterface
        {
            Sent sent = Send(api);
            Until(() => sent.ended, 30f, "no callback from CallApi");
            return sent.ok;
        }

        // One request sent through CallApi from a fresh host: ended once its first callback came, with the
        // status of a success in ok or of an error in error.
        public class Sent
        {
            public GameObject host;
            public bool ended;
            public Status? ok, error;
        }

        public static Sent Send<T>(T api) where T : ApiInterface
        {
            var sent = new Sent { host = new GameObject("call host") };
            sent.host.AddComponent<Host>().StartCoroutine(CallApi.Call(api, (a, s) => { sent.ok = s; sent.ended = true; }, (a, s) => { sent.error = s; sent.ended = true; }));
            return sent;
        }
    }
}
