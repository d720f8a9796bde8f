using System;
using System.Collections.Generic;
using UnityEngine;

namespace Effects.Example {
    /// <summary>
    /// Placeholder assets of a scene, made in code: blank, but for what the scripts read.
    /// </summary>
    public static class SceneAssets {
        /// <summary>
        /// A clear size x size texture whose given pixels (index row by row) carry that red.
        /// </summary>
        public static Texture2D Map(int size, params (int index, byte red)[] pixels) {
            Color32[] colors = new Color32[size * size];
            foreach ((int index, byte red) in pixels) {
                colors[index] = new Color32(red, 0, 0, 255);
            }
            Texture2D map = new Texture2D(size, size);
            map.SetPixels32(colors);
            return map;
        }

        /// <summary>
        /// A map with a pixel every step pixels within radius of the centre, redder toward the
        /// centre and never below 64.
        /// </summary>
        public static Texture2D Disc(int size, int step, int radius) {
            List<(int, byte)> pixels = new List<(int, byte)>();
            for (int y = size / 2 % step; y < size; y += step) {
                for (int x = size / 2 % step; x < size; x += step) {
                    double distance = Math.Sqrt((x - size / 2) * (x - size / 2) + (y - size / 2) * (y - size / 2));
                    if (distance <= radius) {
                        pixels.Add((y * size + x, (byte)(255 - 191 * distance / radius)));
                    }
                }
            }
            return Map(size, pixels.ToArray());
        }

        /// <summary>A camera object tagged MainCamera.</summary>
        public static Camera MainCamera() {
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            return cameraObject.AddComponent<Camera>();
        }

        /// <summary>
        /// A GfxData with the slots the scripts read: the particle and text shaders, shaders 0 to
        /// 7, textures 0 to 2 blank and 3 the noise map, fonts 0 and 1 with their materials.
        /// </summary>
        public static GfxData AddGfxData(Texture2D noiseMap) {
            GfxData gfxData = new GameObject("GfxData").AddComponent<GfxData>();
            Shader[] shaders = new Shader[8];
            for (int i = 0; i < shaders.Length; i++) {
                shaders[i] = Shader.Find("Effects/Slot " + i);
            }
            Host.SetField(gfxData, "shaderParticleAlpha", Shader.Find("Particles/Alpha Blended"));
            Host.SetField(gfxData, "shaderText", Shader.Find("Effects/Text"));
            Host.SetField(gfxData, "shaders", shaders);
            Host.SetField(gfxData, "textures", new[] { new Texture2D(4, 4), new Texture2D(4, 4), new Texture2D(4, 4), noiseMap });
            Host.SetField(gfxData, "fonts", new[] { FontWithMaterial("Regular"), FontWithMaterial("Bold") });
            return gfxData;
        }

        /// <summary>A font with its material, as a font asset has.</summary>
        public static Font FontWithMaterial(string name) {
            return new Font(name) { material = new Material(Shader.Find("GUI/Text Shader")) { name = name } };
        }

        /// <summary>
        /// Eight gradient presets, one per BackgroundGradient preset in order, each with _ColorTop,
        /// _ColorBottom and _Contrast.
        /// </summary>
        public static Material[] Presets() {
            Material[] presets = new Material[8];
            for (int i = 0; i < presets.Length; i++) {
                presets[i] = new Material(Shader.Find("Effects/Gradient")) { name = "Preset " + i };
                presets[i].SetColor("_ColorTop", new Color32((byte)(i * 36), 128, (byte)(252 - i * 36), 255));
                presets[i].SetColor("_ColorBottom", new Color32(255, (byte)(252 - i * 36), (byte)(i * 36), 255));
                presets[i].SetFloat("_Contrast", 1 + i / 10f);
            }
            return presets;
        }
    }
}
