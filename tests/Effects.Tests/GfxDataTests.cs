/*
 * Checks GfxData.Instance. It stays null before any frame, then holds the first of two components
 * once they start. Destroying the other leaves it in place, and only destroying the published one
 * clears it.
 */
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class GfxDataTests : SceneTest {
        [Fact]
        public void FirstToStartIsPublishedAndOnlyItClearsInstance() {
            GfxData first = new GameObject("first").AddComponent<GfxData>();
            GfxData second = new GameObject("second").AddComponent<GfxData>();
            Assert.Null(GfxData.Instance);

            Play(1f / 60);
            Assert.Same(first, GfxData.Instance);

            Object.Destroy(second.gameObject);
            Play(1f / 60);
            Assert.Same(first, GfxData.Instance);

            Object.Destroy(first.gameObject);
            Play(1f / 60);
            Assert.Null(GfxData.Instance);
        }
    }
}
