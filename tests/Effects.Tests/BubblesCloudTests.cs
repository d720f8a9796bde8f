using Effects.Example;
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class BubblesCloudTests : SceneTest {
        private readonly GameObject bubble;
        private readonly TextMesh text;
        private readonly BoxCollider collider;

        // One pooled bubble, shown with text: 1.2 units a second is the default bound speed, and
        // the cloud starts collapsed, at 0, as the pool's text is empty.
        public BubblesCloudTests() {
            SceneAssets.MainCamera();
            SceneAssets.AddGfxData(BubblesKeeperTests.NoiseMap);
            BubblesKeeper keeper = new GameObject("keeper").AddComponent<BubblesKeeper>();
            Play(1f / 60);
            bubble = keeper.Bubbles[0];
            bubble.SetActive(true);
            text = bubble.GetComponent<TextMesh>();
            collider = Host.Child(bubble.transform, "__cloud").GetComponent<BoxCollider>();
        }

        [Fact]
        public void RadiusMovesTowardTheTextWithoutOvershootingAndSquashesTheText() {
            // "Hi there" is 8 cells of 0.275: extents (1.1, 0.1375), plus padding 0.11, so the
            // target radius is (1.21, 0.2475); the collider adds padding 0.6 to the diameter.
            text.text = "Hi there";
            Play(12f / 60);
            // Both axes have grown twelve steps of 0.02 to 0.24.
            AssertNear(new Vector3(2 * 0.24f + 0.6f, 2 * 0.24f + 0.6f, 0.25f), collider.size);
            Assert.Equal((1 - (1.21f - 0.24f)) * 0.055f, text.characterSize, 1e-4);

            text.color = Red;
            Play(49f / 60);
            // Sixty-one steps would reach 1.22: x stops on 1.21, y on 0.2475.
            AssertNear(new Vector3(3.02f, 1.095f, 0.25f), collider.size);
            Assert.Equal(0.055f, text.characterSize);
            Assert.Equal(Red, bubble.GetComponent<Renderer>().material.color);
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void ParticlesAreSizedByWhereTheyFallInTheEllipse() {
            text.text = "Hi there";
            Play(2);
            float[] widths = QuadWidths(Vertices(bubble.transform, "__cloud"));
            // Order is by pixel: the corner (-1.55, -1.55) lies far outside the ellipse, the
            // centre (0.05, 0.05) near its middle, where 0.811 grows to about 1.59 plus squeeze.
            Assert.Equal(0, widths[0]);
            Assert.InRange(widths[2], 1.58f - 0.1127f, 1.59f + 0.1127f);
        }

        [Fact]
        public void CloudCollapsesAfterItsTextIsEmptyForASecondUntilTheTextReturns() {
            // Empty text has a target of 0.0385, which steps of 0.02 leave at 0.04, within the
            // bound precision: a collider 0.68 wide. Collapsed, the radius is 0 and no particle shows.
            text.text = "Hi";
            Play(1);
            text.text = "";
            Play(0.9f);
            Assert.Equal(0.68f, collider.size.x, 1e-4);

            Play(20f / 60);
            Assert.Equal(0.6f, collider.size.x, 1e-4);
            Assert.All(QuadWidths(Vertices(bubble.transform, "__cloud")), width => Assert.Equal(0, width));
            Play(2);
            Assert.Equal(0.6f, collider.size.x, 1e-4);

            text.text = "Hi";
            Play(1f / 60);
            Assert.Equal(0.64f, collider.size.x, 1e-4);
        }
    }
}
