using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The game started once in this process (the engine is one per process), for the tests that call its parts directly.
    public class BootedGame
    {
        /// <summary>
        /// Runs once for the whole Engine collection: 300 frames let loading finish before any test
        /// starts.
        /// </summary>
        public BootedGame()
        {
            Example.Program.Start();
            EngineLoop.RunFrames(300);
        }

        // The engine's thread is the test's: its continuations must come back here.
        public static void Frames(int count)
        {
            EngineLoop.Initialize();
            EngineLoop.RunFrames(count);
        }

        /// <summary>
        /// Writes a field, public or private, by reflection. A misspelled name ends in a
        /// NullReferenceException.
        /// </summary>
        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
                .SetValue(target, value);
    }

    /// <summary>
    /// xUnit runs the classes of one collection one at a time, sharing the single BootedGame.
    /// </summary>
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<BootedGame>
    {
    }
}
