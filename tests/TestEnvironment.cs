using System;
using System.IO;
using System.Runtime.CompilerServices;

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
