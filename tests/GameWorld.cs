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
            if (Server == null)
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                prefix = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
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

        // stubs/Server/data of this checkout, wherever the build output is.
        static string DataPath([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "..", "stubs", "Server", "data"));
        }

        // Runs a coroutine on a fresh behaviour through the player loop until it ends.
        public static void Run(IEnumerator routine, float seconds = 30f)
        {
            bool done = false;
            new GameObject("test host").AddComponent<Host>().StartCoroutine(Then(routine, () => done = true));
            Until(() => done, seconds, "the coroutine did not end");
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
            bool ended = false;
            Status? status = null;
            new GameObject("call host").AddComponent<Host>().StartCoroutine(CallApi.Call(api, (a, s) => { status = s; ended = true; }, (a, s) => ended = true));
            Until(() => ended, 30f, "no callback from CallApi");
            return status;
        }
    }
}
