/*
 * Tests how BubblesKeeper behaves over played frames. The bubble pool stays null until a GfxData
 * exists. It is then built as inactive children of the main camera, using GfxData's fonts and
 * shaders and a cloud of particles read from the noise map. An empty pool is rebuilt, and the
 * global shader clock advances and wraps. A missing cloud shader is logged.
 */
using Effects.Example;
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class BubblesKeeperTests : SceneTest {
        // Pixels 0 and 1 are the corner of a 32-wide map and 528 its centre; red 36 passes the
        // default cut-off (0.141), 35 does not.
        internal static readonly Texture2D NoiseMap = SceneAssets.Map(32, (0, 255), (1, 36), (2, 35), (528, 255));

        [Fact]
        public void BuildsThePoolOnceGfxDataExists() {
            Camera camera = SceneAssets.MainCamera();
            BubblesKeeper keeper = new GameObject("keeper").AddComponent<BubblesKeeper>();
            Host.SetField(keeper, "particleCutoff", 36 / 255f);
            // Two frames with a camera but no GfxData must leave the pool unbuilt without failing.
            Play(2f / 60);
            Assert.Null(keeper.Bubbles);

            GfxData gfxData = SceneAssets.AddGfxData(NoiseMap);
            Play(1f / 60);
            Assert.Equal(2, keeper.Bubbles.Length);
            foreach (GameObject bubble in keeper.Bubbles) {
                Assert.False(bubble.activeSelf);
                Assert.Same(camera.transform, bubble.transform.parent);
                Assert.Same(gfxData.Fonts[0], bubble.GetComponent<TextMesh>().font);
                Assert.Same(gfxData.Shaders[7], bubble.GetComponent<Renderer>().material.shader);
                GameObject cloud = Host.Child(bubble.transform, "__cloud");
                Assert.Same(gfxData.Shaders[6], cloud.GetComponent<Renderer>().material.shader);
                Vector3[] particles = cloud.GetComponent<BubblesCloud>().ParticlesPos;
                // Pixel i lands at (i mod 32 − 16, i div 32 − 16): pixel 1 gives (−15,−16) and
                // pixel 528 gives (16−16, 16−16) = origin. Pixel 2 (red 35) is dropped.
                Assert.Equal(new[] { new Vector3(-16, -16, 0), new Vector3(-15, -16, 0), Vector3.zero }, particles);
            }
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void AnEmptyBubblesArrayRebuildsThePool() {
            SceneAssets.MainCamera();
            SceneAssets.AddGfxData(NoiseMap);
            BubblesKeeper keeper = new GameObject("keeper").AddComponent<BubblesKeeper>();
            Play(1f / 60);
            GameObject first = keeper.Bubbles[0];

            // Replacing the pool with an empty array makes the next frame build fresh objects.
            keeper.Bubbles = new GameObject[0];
            Play(1f / 60);
            Assert.Equal(2, keeper.Bubbles.Length);
            Assert.NotSame(first, keeper.Bubbles[0]);
        }

        [Fact]
        public void ShaderClockAdvancesAndWrapsIntoZeroToOne() {
            new GameObject("keeper").AddComponent<BubblesKeeper>();
            // This needs no camera or GfxData. Sixty frames of 1/60 s give 0.015, so the clock
            // gains 0.015 per second.
            Play(1);
            Assert.Equal(0.015f, Shader.globalFloats["_timeOffset"], 1e-5);

            for (int i = 0; i < 10; i++) {
                // Another 100 s brings the total to 101 s × 0.015 = 1.515, which wraps to 0.515.
                Host.Frame(10);
            }
            Assert.Equal(0.515f, Shader.globalFloats["_timeOffset"], 1e-4);
        }

        [Fact]
        public void LogsMissingCloudAssets() {
            SceneAssets.MainCamera();
            SceneAssets.AddGfxData(NoiseMap).Shaders[6] = null;
            new GameObject("keeper").AddComponent<BubblesKeeper>();
            Play(1f / 60);
            Assert.Contains("Cloud-assets not found", Errors.ToString());
        }
    }
}
