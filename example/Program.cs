/*
 * Builds one scene with a camera, a GfxData holder, a sky gradient, a message bubble, a bubble
 * pool and an outlined label, and sets their saved fields through Host.SetField. It then plays 180
 * frames of 1/60 s each through Host.Frame. At frames 1 and 60 it changes settings, and it takes
 * the keeper's first pooled bubble once one exists. Afterwards it reads back materials, mesh
 * vertices, colliders and child text objects, and prints them.
 */
using System;
using System.Linq;
using Effects.Background;
using UnityEngine;

namespace Effects.Example {
    /// <summary>
    /// Plays the host: a scene with every effect, run for three seconds through the stand-in's
    /// frame loop, then prints what the scripts computed.
    /// </summary>
    public static class Program {
        /// <summary>Plays the scene and prints the figures; exits with 0.</summary>
        public static int Main() {
            Camera camera = SceneAssets.MainCamera();
            camera.transform.localPosition = new Vector3(0, 10, 0);
            GfxData gfxData = SceneAssets.AddGfxData(SceneAssets.Disc(32, 3, 12));

            GameObject sky = new GameObject("Sky");
            sky.transform.parent = camera.transform;
            BackgroundGradient background = sky.AddComponent<BackgroundGradient>();
            // SetField throws ArgumentException for a name that is not a [SerializeField] field.
            // Every field must be set before the first Host.Frame, since Start runs in frame 1.
            Host.SetField(background, "backgroundMaterials", SceneAssets.Presets());
            Host.SetField(background, "fadeInTimer", 1f);

            BubbleMessage bubble = new GameObject("Bubble").AddComponent<BubbleMessage>();
            bubble.transform.localPosition = new Vector3(0, 10, 5);
            Host.SetField(bubble, "particleMaps", new[] { SceneAssets.Disc(64, 4, 20), SceneAssets.Disc(64, 4, 14) });
            Host.SetField(bubble, "particles", new[] { new Texture2D(8, 8), new Texture2D(8, 8) });
            // For an enum field, Host.SetField parses the member name given as a string.
            Host.SetField(bubble, "bubbleType", "Thought");

            BubblesKeeper keeper = new GameObject("Bubbles").AddComponent<BubblesKeeper>();
            GameObject pooled = null;

            GameObject label = new GameObject("Label");
            TextMesh labelText = label.AddComponent<TextMesh>();
            labelText.font = gfxData.Fonts[0];
            // Adding the TextMesh also added a MeshRenderer, so GetComponent<Renderer>() finds
            // that renderer here.
            label.GetComponent<Renderer>().material = labelText.font.material;
            OutlineTextMesh outline = label.AddComponent<OutlineTextMesh>();

            // 180 × 1/60 s gives three seconds. Frame 1 runs every Start before any Update, so the
            // changes made when frame == 1 land after that first pass.
            for (int frame = 1; frame <= 180; frame++) {
                Host.Frame(1f / 60);
                if (frame == 1) {
                    outline.TextMeshText = "Outlined";
                    outline.TextMeshColorSet(new Color32(255, 204, 0, 255), Color.black);
                }
                if (frame == 60) {
                    Host.SetField(background, "backgroundEnum", "Purple");
                    bubble.BubbleUpdateSettings(Color.white, Color.black, new Color32(255, 230, 230, 255), Color.black, 60, 0.1f, "A thought", new Texture2D(16, 16));
                }
                // This waits until keeper.Bubbles is non-null. The pooled == null test makes it
                // run only once.
                if (pooled == null && keeper.Bubbles != null) {
                    pooled = keeper.Bubbles[0];
                    pooled.SetActive(true);
                    pooled.GetComponent<TextMesh>().text = "Hi there";
                }
            }

            // If the gradient script already read this renderer's material, this returns the same
            // instance, so the printed values are the ones the script set.
            Material skyMaterial = sky.GetComponent<Renderer>().material;
            Console.WriteLine("BackgroundGradient: _ColorTop {0}, _Placement {1:F4}, _Alpha {2:F2}",
                Format(skyMaterial.GetColor("_ColorTop")), skyMaterial.GetFloat("_Placement"), skyMaterial.GetFloat("_Alpha"));

            Vector3[] quads = Host.Child(bubble, "__cluster").GetComponent<MeshFilter>().mesh.vertices;
            // Each quad is four vertices, and it counts when its third corner lies right of its
            // first. A quad whose corners are all at x = 0 is left out.
            int placed = Enumerable.Range(0, quads.Length / 4).Count(i => quads[4 * i + 2].x > quads[4 * i].x);
            Console.WriteLine("BubbleMessage: {0} particle quads placed, collider {1}, text \"{2}\"",
                placed, Format(bubble.GetComponent<BoxCollider>().size), Host.Child(bubble, "__text").GetComponent<TextMesh>().text);

            Console.WriteLine("BubblesKeeper: pool of {0}, active cloud's collider {1}, its text's characterSize {2:F4}",
                keeper.Bubbles.Length, Format(Host.Child(pooled.transform, "__cloud").GetComponent<BoxCollider>().size), pooled.GetComponent<TextMesh>().characterSize);

            // Host.Child returns null when no child has that name, and GetComponent would then
            // throw.
            TextMesh outlineText = Host.Child(label.transform, "__outline").GetComponent<TextMesh>();
            Console.WriteLine("OutlineTextMesh: text \"{0}\", colour {1}, offsetZ {2:F3}", outlineText.text, Format(outlineText.color), outlineText.offsetZ);

            Console.WriteLine("EffectsVersion: {0}", EffectsVersion.Version);
            return 0;
        }

        private static string Format(Vector3 v) {
            return string.Format("({0:F3}, {1:F3}, {2:F3})", v.x, v.y, v.z);
        }

        private static string Format(Color c) {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", c.r, c.g, c.b, c.a);
        }
    }
}
