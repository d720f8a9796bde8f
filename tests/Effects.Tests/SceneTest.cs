using System;
using System.IO;
using System.Linq;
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
        protected static readonly Color Red = new Color32(255, 0, 0, 255), Blue = new Color32(0, 0, 255, 255);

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

        /// <summary>The vertices of the mesh on parent's child of that name.</summary>
        protected static Vector3[] Vertices(Component parent, string child) {
            return Host.Child(parent, child).GetComponent<MeshFilter>().mesh.vertices;
        }

        /// <summary>The width of each quad of four vertices.</summary>
        protected static float[] QuadWidths(Vector3[] vertices) {
            return Enumerable.Range(0, vertices.Length / 4).Select(i => vertices[4 * i + 2].x - vertices[4 * i].x).ToArray();
        }

        protected static void AssertNear(Vector3 expected, Vector3 actual) {
            AssertNear(new[] { expected.x, expected.y, expected.z }, new[] { actual.x, actual.y, actual.z });
        }

        protected static void AssertNear(Color expected, Color actual) {
            AssertNear(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a });
        }

        private static void AssertNear(float[] expected, float[] actual) {
            Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a)).All(d => d < 1e-4),
                string.Format("expected ({0}), got ({1})", string.Join(", ", expected), string.Join(", ", actual)));
        }
    }
}
