/*
 * Tests that BackgroundGradient, placed under the main camera, builds a wide quad in front of the
 * camera. It also checks that the sky drives its own material instance from a preset, with horizon
 * placement, a fade-in and timed blends between presets. Without a camera parent or a preset, it
 * is expected to log an error and build nothing. Each test makes a sky with Sky, sets its fields
 * or properties, then advances time with Play.
 */
using Effects.Background;
using Effects.Example;
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class BackgroundGradientTests : SceneTest {
        /// <summary>
        /// xUnit builds a new instance for each test, so clearing an entry in one test affects only
        /// that test.
        /// </summary>
        private readonly Material[] presets = SceneAssets.Presets();
        private readonly Camera camera;

        // Field initialisers run before the base clears the scene, so the camera is made here.
        public BackgroundGradientTests() {
            camera = SceneAssets.MainCamera();
        }

        private BackgroundGradient Sky(Transform parent) {
            GameObject sky = new GameObject("sky");
            sky.transform.parent = parent;
            BackgroundGradient background = sky.AddComponent<BackgroundGradient>();
            // The tests pair index 0 with the starting preset, 6 with Teal, 7 with Dark and 3 with
            // Red.
            Host.SetField(background, "backgroundMaterials", presets);
            return background;
        }

        /// <summary>
        /// The test reads the material the sky itself writes to, so it is compared with the presets
        /// by value, not by reference.
        /// </summary>
        private static Material SkyMaterial(BackgroundGradient background) {
            return background.GetComponent<Renderer>().material;
        }

        [Fact]
        public void BuildsItsQuadUnderTheCameraPlacesTheHorizonAndFadesIn() {
            camera.transform.localPosition = new Vector3(0, 10, 0);
            BackgroundGradient background = Sky(camera.transform);
            Host.SetField(background, "fadeInTimer", 2f);
            Host.SetField(background, "backgroundEnum", "Teal");

            // Half a second of a two-second fade gives alpha 0.5 / 2 = 0.25. The quad is expected
            // to be 1000 by 93 and centred, 80 ahead of the camera at the camera's height.
            Play(0.5f);
            Vector3[] corners = background.GetComponent<MeshFilter>().mesh.vertices;
            AssertNear(new Vector3(-500, -46.5f, 0), corners[0]);
            AssertNear(new Vector3(500, 46.5f, 0), corners[2]);
            AssertNear(new Vector3(0, 10, 80), background.transform.position);
            Material material = SkyMaterial(background);
            Assert.NotSame(presets[6], material);
            AssertNear(presets[6].GetColor("_ColorTop"), material.GetColor("_ColorTop"));
            // Placement is counted in quad heights of 93: here the expected value is -9 over 93,
            // with the camera raised to 10.
            Assert.Equal(-9f / 93, material.GetFloat("_Placement"), 1e-4);
            Assert.Equal(0.25f, material.GetFloat("_Alpha"), 1e-4);

            // After 2.5 seconds in all, the fade is over, so alpha is expected to stop at exactly
            // 1 and not overshoot.
            Play(2f);
            Assert.Equal(1f, material.GetFloat("_Alpha"));
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void HeightObjectOverridesHeightValue() {
            BackgroundGradient background = Sky(camera.transform);
            background.HeightValue = 20;
            Play(1f / 60);
            Assert.Equal(20f / 93, SkyMaterial(background).GetFloat("_Placement"), 1e-4);

            GameObject mountain = new GameObject("mountain");
            mountain.transform.localPosition = new Vector3(0, -31, 0);
            // Once a HeightObject is set, its y of -31 replaces HeightValue in the placement.
            background.HeightObject = mountain;
            Play(1f / 60);
            Assert.Equal(-31f / 93, SkyMaterial(background).GetFloat("_Placement"), 1e-4);
        }

        [Fact]
        public void NewPresetBlendsOverTransitionTimerAndEndsOnIt() {
            BackgroundGradient background = Sky(camera.transform);
            Play(1f / 60);
            Material material = SkyMaterial(background);

            background.Background = BackgroundGradient.BackgroundEnum.Dark;
            // After 0.25 seconds, every colour and float is expected to be a quarter of the way
            // from preset 0 to preset 7. After a further second, they must equal the target
            // exactly, not just come near it.
            Play(0.25f);
            Color from = presets[0].GetColor("_ColorBottom"), to = presets[7].GetColor("_ColorBottom");
            AssertNear(to * 0.25f + from * 0.75f, material.GetColor("_ColorBottom"));
            Assert.Equal(1.7f * 0.25f + 1f * 0.75f, material.GetFloat("_Contrast"), 1e-4);

            Play(1f);
            Assert.Equal(presets[7].GetColor("_ColorTop"), material.GetColor("_ColorTop"));
            Assert.Equal(presets[7].GetColor("_ColorBottom"), material.GetColor("_ColorBottom"));
            Assert.Equal(presets[7].GetFloat("_Contrast"), material.GetFloat("_Contrast"));
        }

        [Fact]
        public void WithoutCameraParentOrPresetItLogsAndBuildsNothing() {
            BackgroundGradient loose = Sky(new GameObject("not a camera").transform);
            // This entry is cleared before the second sky is made, which asks for Red, so its
            // material lookup fails and it also builds no mesh.
            presets[3] = null;
            BackgroundGradient missing = Sky(camera.transform);
            missing.Background = BackgroundGradient.BackgroundEnum.Red;

            Play(1f / 60);
            Assert.Contains("should be loaded on the main camera", Errors.ToString());
            Assert.Contains("Could not get material from bundle", Errors.ToString());
            Assert.Null(loose.GetComponent<MeshFilter>());
            Assert.Null(missing.GetComponent<MeshFilter>());
        }

        [Fact]
        public void BuildsOnTheFirstRetryThatFindsItsCamera() {
            // The first frame fails on the parent; the sky is expected to check again on a later
            // frame and build then, once it is reparented under the camera.
            BackgroundGradient background = Sky(new GameObject("not a camera").transform);
            Play(1f / 60);
            background.transform.parent = camera.transform;
            // Drops the first frame's error so the last assertion checks only the retry.
            Errors.GetStringBuilder().Clear();
            Play(1f / 60);
            Assert.NotNull(background.GetComponent<MeshFilter>());
            Assert.Equal("", Errors.ToString());
        }
    }
}
