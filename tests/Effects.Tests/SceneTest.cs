using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's scene is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Effects.Tests {
    /// <summary>
    /// Starts each test on an empty scene and collects what it logs as errors.
    /// </summary>
    public abstract class SceneTest : IDisposable {
        private readonly TextWriter standardError = Console.Error;
        protected readonly StringWriter Errors = new StringWriter();

        protected SceneTest() {
            Host.Clear();
            Console.SetError(Errors);
        }

        public void Dispose() {
            Host.Clear();
            Console.SetError(standardError);
        }

        /// <summary>Plays frames of 1/60 s for about that many seconds.</summary>
        protected static void Play(float seconds) {
            for (int frame = 0; frame < Math.Round(seconds * 60); frame++) {
                Host.Frame(1f / 60);
            }
        }
    }
}
