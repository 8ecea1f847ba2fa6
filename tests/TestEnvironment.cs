using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in's player loop and the game's singletons are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Points the engine stand-in's data folder at a fresh folder before any game class reads it.
    static class TestEnvironment
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        }
    }
}
