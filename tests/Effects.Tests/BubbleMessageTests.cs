/*
 * Tests BubbleMessage, which builds a front cluster of particle quads from a 64 by 64 map, with a
 * slightly larger background behind it. It also adds text with an outline, a collider sized to the
 * text, an optional image quad, and a facing toward the camera. Bubble makes a fresh camera and
 * GfxData and gives the component a thought map and a speech map. Each test then runs frames with
 * Play and reads the child objects, meshes and error log.
 */
using System.Linq;
using Effects.Example;
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class BubbleMessageTests : SceneTest {
        // Pixel 130 is column 2, row 2 of a 64-wide map; red 36 is the default cut-off, 35 is not.
        private static readonly Texture2D thoughtMap = SceneAssets.Map(64, (130, 128), (131, 36), (132, 35), (4000, 255));
        private static readonly Texture2D speechMap = SceneAssets.Map(64, (2080, 255));

        private Camera camera;
        private GfxData gfxData;

        /// <summary>
        /// The camera and GfxData are made here rather than in a constructor, so the last test can
        /// run without any GfxData.
        /// </summary>
        private BubbleMessage Bubble(Texture2D thought) {
            camera = SceneAssets.MainCamera();
            gfxData = SceneAssets.AddGfxData(SceneAssets.Map(32));
            BubbleMessage bubble = new GameObject("bubble").AddComponent<BubbleMessage>();
            Host.SetField(bubble, "particleMaps", new[] { thought, speechMap });
            Host.SetField(bubble, "particles", new[] { new Texture2D(8, 8), new Texture2D(8, 8) });
            Host.SetField(bubble, "bubbleType", "Thought");
            return bubble;
        }

        private static TextMesh Text(BubbleMessage bubble, string child) {
            return Host.Child(bubble, child).GetComponent<TextMesh>();
        }

        [Fact]
        public void BuildsParticlesFromTheMapAndSizesItsColliderToTheText() {
            BubbleMessage bubble = Bubble(thoughtMap);
            Play(3f / 60);

            Vector3[] front = Vertices(bubble, "__cluster"), back = Vertices(bubble, "__background");
            // Pixels 130, 131 and 4000 pass the cut-off, so three quads have width.
            Assert.Equal(3, QuadWidths(front).Count(width => width > 0));
            // A quad's width is its red value over 255. Pixel 130 lands at (-15, -15), and the
            // speech map's pixel 2080 (column 32, row 32) lands at the origin, which fits half a
            // unit per pixel from the map's centre.
            float half = 128 / 255f / 2;
            AssertNear(new Vector3(-15 - half, -15 - half, 0), front[0]);
            AssertNear(new Vector3(-15 + half, -15 + half, 0), front[2]);
            // The background quad is expected to be 0.065 larger on each side than the front one.
            AssertNear(new Vector3(-15 - half - 0.065f, -15 - half - 0.065f, 0), back[0]);
            Material particles = Host.Child(bubble, "__cluster").GetComponent<Renderer>().material;
            Assert.Same(gfxData.ShaderParticleAlpha, particles.shader);
            // Both quads use the same particle shader; only the background is expected to set
            // _AlphaOnly.
            Assert.Equal(0, particles.GetFloat("_AlphaOnly"));
            Assert.Equal(1, Host.Child(bubble, "__background").GetComponent<Renderer>().material.GetFloat("_AlphaOnly"));

            Assert.Equal("Hello", Text(bubble, "__text").text);
            Assert.Same(gfxData.Fonts[1], Text(bubble, "__textOutline").font);
            // For the default "Hello", the collider is expected to be five characters of 0.72
            // wide, one high and 0.04 deep.
            AssertNear(new Vector3(5 * 0.72f, 0.72f, 0.04f), bubble.GetComponent<BoxCollider>().size);
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void SwitchingToAMapWithFewerParticlesLeavesNoStaleQuads() {
            BubbleMessage bubble = Bubble(thoughtMap);
            Play(3f / 60);
            bubble.CurrentBubbleType = BubbleMessage.BubbleType.Speech;
            Play(3f / 60);

            Vector3[] front = Vertices(bubble, "__cluster");
            // The speech map has one pixel, so after the switch only the first quad has width. The
            // quads the thought map used are expected to be flat, with their vertices at
            // float.MinValue.
            Assert.Equal(new[] { 1f, 0, 0 }, QuadWidths(front).Take(3));
            AssertNear(new Vector3(-0.5f, -0.5f, 0), front[0]);
            Assert.Equal(float.MinValue, front[4].y);
        }

        [Fact]
        public void UpdateSettingsAppliesWhatIsGivenAndLeavesTheRest() {
            BubbleMessage bubble = Bubble(thoughtMap);
            Play(3f / 60);
            TextMesh text = Text(bubble, "__text"), outline = Text(bubble, "__textOutline");

            // Zero sizes, empty text and a null image are expected to keep the earlier text, font
            // size 90 and character size 0.08, while all four colours are applied regardless.
            bubble.BubbleUpdateSettings(Color.white, Color.black, Red, Blue, 0, 0, "", null);
            Assert.Equal("Hello", outline.text);
            Assert.Equal(90, text.fontSize);
            Assert.Equal(0.08f, outline.characterSize);
            Assert.Equal(Color.white, text.GetComponent<Renderer>().material.color);
            Assert.Equal(Color.black, outline.color);
            Assert.Equal(Red, Host.Child(bubble, "__cluster").GetComponent<Renderer>().material.color);
            Assert.Equal(Blue, Host.Child(bubble, "__background").GetComponent<Renderer>().material.color);

            // Non-zero sizes and non-empty text are expected to reach both the text and its
            // outline.
            bubble.BubbleUpdateSettings(Color.white, Color.black, Color.white, Color.white, 40, 0.2f, "Bye", null);
            Assert.Equal("Bye", text.text);
            Assert.Equal("Bye", outline.text);
            Assert.Equal(40, outline.fontSize);
            Assert.Equal(0.2f, text.characterSize);
        }

        [Fact]
        public void ImageQuadShowsOnlyWhileAnImageIsSet() {
            BubbleMessage bubble = Bubble(thoughtMap);
            Play(3f / 60);
            GameObject image = Host.Child(bubble, "__image");
            Assert.False(image.activeSelf);

            Texture2D picture = new Texture2D(16, 16);
            bubble.BubbleUpdateSettings(Color.white, Color.black, Color.white, Color.white, 0, 0, "", picture);
            // Within the next frames, the image quad is expected to turn on, showing the picture
            // as _MainTex.
            Play(2f / 60);
            Assert.True(image.activeSelf);
            Assert.Same(picture, image.GetComponent<Renderer>().material.textures["_MainTex"]);
        }

        [Fact]
        public void FacesATurnedCamera() {
            BubbleMessage bubble = Bubble(thoughtMap);
            // The camera is turned to face +x; the bubble is expected to face the same way, with
            // its up staying up.
            camera.transform.LookAt(new Vector3(1, 0, 0), Vector3.up);
            Play(3f / 60);
            AssertNear(new Vector3(1, 0, 0), bubble.transform.rotation * Vector3.forward);
            AssertNear(Vector3.up, bubble.transform.rotation * Vector3.up);
        }

        [Fact]
        public void LogsAMapThatIsNot64By64() {
            Bubble(SceneAssets.Map(32, (130, 128)));
            Play(3f / 60);
            // The message names the map by its index in particleMaps.
            Assert.Contains("Particlemap 0 was not 64x64 px.", Errors.ToString());
        }

        [Fact]
        public void LogsAMapWithMoreParticlesThanAllocatedAndPlacesTheAllocatedOnes() {
            BubbleMessage bubble = Bubble(thoughtMap);
            // Two quads are allocated for a map with three particles: two are expected to be
            // placed, and the log names the count needed.
            Host.SetField(bubble, "particleAllocated", 2);
            Play(3f / 60);
            Assert.Equal(2, QuadWidths(Vertices(bubble, "__cluster")).Count(width => width > 0));
            // Trim drops surrounding whitespace, such as the line ending after the message.
            Assert.Equal("To few particles for map[0], allocate 3.", Errors.ToString().Trim());
        }

        [Fact]
        public void LogsWhenNoGfxDataComesWithinTenSeconds() {
            // There is no camera or GfxData here: the bubble is expected to wait silently for up
            // to ten seconds, then log and build no cluster.
            BubbleMessage bubble = new GameObject("bubble").AddComponent<BubbleMessage>();
            Play(9.9f);
            Assert.Equal("", Errors.ToString());
            Play(0.2f);
            Assert.Contains("Is the \"GfxData\" resource loadad", Errors.ToString());
            Assert.Null(Host.Child(bubble, "__cluster"));
        }
    }
}
