/*
 * Tests OutlineTextMesh on a label TextMesh that is rebuilt for each test beside a GfxData with a
 * blank 32-wide map. The component adds an "__outline" child TextMesh that copies the label's
 * text, character size and font size. It puts GfxData's Fonts[0] on the label and Fonts[1] on the
 * copy, and Shaders[7] on both. The copy stays inactive until about 0.2 s has played. Text and
 * colours set through the script reach the label at once and the outline on a later frame.
 */
using Effects.Example;
using UnityEngine;
using Xunit;

namespace Effects.Tests {
    public class OutlineTextMeshTests : SceneTest {
        private readonly GfxData gfxData;
        private readonly TextMesh label;

        // A working TextMesh: a font, and its material on the renderer.
        public OutlineTextMeshTests() {
            gfxData = SceneAssets.AddGfxData(SceneAssets.Map(32));
            label = new GameObject("label").AddComponent<TextMesh>();
            label.font = SceneAssets.FontWithMaterial("Label");
            label.GetComponent<Renderer>().material = label.font.material;
            label.text = "Label";
            label.characterSize = 0.2f;
            label.fontSize = 30;
            label.lineSpacing = 1.5f;
        }

        /// <summary>
        /// Returns the outline TextMesh that the component creates under the label.
        /// </summary>
        private TextMesh Outline() {
            return Host.Child(label, "__outline").GetComponent<TextMesh>();
        }

        [Fact]
        public void AddsAnOutlineThatFollowsTheTextAndShowsAfterTheFirstSlowTick() {
            label.gameObject.AddComponent<OutlineTextMesh>();
            Play(1f / 60);
            TextMesh copy = Outline();
            Assert.False(copy.gameObject.activeSelf);
            Assert.Equal("Label", copy.text);
            Assert.Equal(0.2f, copy.characterSize);
            Assert.Equal(30, copy.fontSize);
            Assert.Equal(0.01f, copy.offsetZ);
            Assert.Same(gfxData.Fonts[0], label.font);
            Assert.Same(gfxData.Fonts[1], copy.font);
            Assert.Same(gfxData.Shaders[7], label.GetComponent<Renderer>().material.shader);
            Assert.Same(gfxData.Shaders[7], copy.GetComponent<Renderer>().material.shader);

            // The twelve further frames reach the slower update, which shows the copy and only
            // then copies the label's line spacing.
            Play(0.2f);
            Assert.True(copy.gameObject.activeSelf);
            Assert.Equal(1.5f, copy.lineSpacing);
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void TextAndColoursAreSetThroughTheScript() {
            OutlineTextMesh outline = label.gameObject.AddComponent<OutlineTextMesh>();
            Play(1f / 60);
            outline.TextMeshText = "New";
            outline.TextMeshColorSet(Red, Blue);
            Assert.Equal("New", label.text);
            Assert.Equal("New", outline.TextMeshText);
            Assert.Equal(Red, label.color);

            Play(1f / 60);
            Assert.Equal("New", Outline().text);
            Assert.Equal(Red, label.GetComponent<Renderer>().material.color);
            Assert.Equal(Blue, Outline().GetComponent<Renderer>().material.color);
        }

        [Fact]
        public void SetsUpOnceAGfxDataThatStartsLaterIsFound() {
            // An inactive GfxData does not start during the first frame, so setup must keep
            // looking until one is found later.
            gfxData.gameObject.SetActive(false);
            label.gameObject.AddComponent<OutlineTextMesh>();
            Play(1f / 60);
            gfxData.gameObject.SetActive(true);
            Play(0.2f);
            Assert.True(Outline().gameObject.activeSelf);
            Assert.Same(gfxData.Shaders[7], label.GetComponent<Renderer>().material.shader);
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void ColoursATextAlreadyOnTheTextShader() {
            // A label already on the text shader must still take the colour passed to
            // TextMeshColorSet.
            label.GetComponent<Renderer>().material = new Material(gfxData.Shaders[7]);
            OutlineTextMesh outline = label.gameObject.AddComponent<OutlineTextMesh>();
            Play(1f / 60);
            outline.TextMeshColorSet(Red, Blue);
            Play(1f / 60);
            Assert.Equal(Red, label.GetComponent<Renderer>().material.color);
            Assert.Equal("", Errors.ToString());
        }

        [Fact]
        public void LogsAnObjectWithoutTextMesh() {
            new GameObject("bare").AddComponent<OutlineTextMesh>();
            Play(1f / 60);
            // The logged message names the game object that lacks a TextMesh.
            Assert.Contains("Missing origin TextMesh component, did you add one to \"bare\"?", Errors.ToString());
        }
    }
}
