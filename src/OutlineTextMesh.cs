using UnityEngine;
using System;

namespace Effects {
    /// <summary>
    /// A freestanding script used to add outline to another TextMesh, a working one.
    /// This script will generate a second TextMesh (outline) and use a shader to render text in two modes.
    /// 
    /// To use, create a working TextMesh, then add script to it.
    /// </summary>
    public class OutlineTextMesh : MonoBehaviour {
        /// <summary>
        /// Worldspace distance between text and outline.
        /// </summary>
        [SerializeField, Range(0f, 0.02f), Tooltip("Worldspace distance between text and outline.")]
        private float fontZOffset = 0.01f;

        private GfxData gfxData;
        private GameObject outlineObject;
        private TextMesh originTextMesh;
        private TextMesh outlineTextMesh;
        private Material originMaterial;
        private Material outlineMaterial;
        private float timerNonVitalUpdates;
        private float timerGfxData = 10.0f;
        private bool isViable;
        private bool isOriginShaderGood;
        private bool isOutlineShaderGood;

        /// <summary>
        /// Gets or sets the text mesh text.
        /// </summary>
        /// <value>The text mesh text.</value>
        public string TextMeshText {
            get {
                // The getter and setter fetch the component lazily, so they work even before
                // OutlineInitialize has run.
                if (!originTextMesh) { originTextMesh = gameObject.GetComponent<TextMesh>(); }
                return originTextMesh.text;
            }
            set {
                if (!originTextMesh) { originTextMesh = gameObject.GetComponent<TextMesh>(); }
                originTextMesh.text = value;
            }
        }

        /// <summary>
        /// Sets the text and outline colors.
        /// </summary>
        /// <param name="colorText">Color of the text.</param>
        /// <param name="colorTextOutline">Color of the text outline.</param>
        public void TextMeshColorSet(Color colorText, Color colorTextOutline) {
            // Initialization is retried on demand. A second failure means GfxData or the origin
            // TextMesh is still missing.
            if (!isOriginShaderGood || !isOutlineShaderGood) { OutlineInitialize(); }
            if (!isOriginShaderGood || !isOutlineShaderGood) { Debug.LogError("Something went wrong, check log.\n"); return; }
            originTextMesh.color = colorText;
            outlineTextMesh.color = colorTextOutline;
        }
        /// <summary>
        /// Generates a second TextMesh (outline) and material, setting both material shaders to effectshader.
        /// If already done, skips to parameterupdate.
        /// </summary>
        private void OutlineInitialize() {
            // failsafe is viable check
            if (!isViable) {
                // Viability is assumed first and cleared only when the origin TextMesh is absent,
                // so this check is repeated on each call until it succeeds.
                isViable = true;
                originTextMesh = gameObject.GetComponent<TextMesh>();
                if (!originTextMesh) {
                    isViable = false;
                    Debug.LogErrorFormat("Missing origin TextMesh component, did you add one to \"{0}\"?\n", name);
                    return;
                }
            }
            // create outline TextMesh
            if (isViable && !outlineObject) {
                outlineObject = new GameObject("__outline");
                outlineObject.transform.parent = transform;
                outlineObject.transform.localPosition = Vector3.zero;
                outlineObject.transform.localScale = Vector3.one;
                outlineObject.transform.localRotation = Quaternion.identity;
                outlineTextMesh = outlineObject.AddComponent<TextMesh>();
                // The origin text casts no shadow. Only the outline copy is allowed to cast
                // shadows.
                RendererSafeSettings(gameObject.GetComponent<MeshRenderer>(), false);
                RendererSafeSettings(outlineObject.GetComponent<MeshRenderer>(), true);
                // The outline stays hidden until Update has copied the text settings across once,
                // which is when it gets activated.
                outlineObject.SetActive(false);
            }
            // Resource link is locked into memory once active, we must wait until gfxData is active
            if (!gfxData) { ResourceGfxData(); }
            // Everything below needs GfxData's fonts and shaders, so it stops here until the
            // registry exists.
            if (!gfxData) { Debug.LogErrorFormat("GfxData was called before loaded.\nCommand skipped."); return; }
            // init material
            if (!isOriginShaderGood) {
                Renderer renderer = gameObject.GetComponent<Renderer>();
                // A renderer already on shader 7 keeps its font, material and colour.
                if (renderer.material.shader != gfxData.Shaders[7]) {
                    originTextMesh.font = gfxData.Fonts[0];
                    renderer.material = gfxData.Fonts[0].material;
                    renderer.material.shader = gfxData.Shaders[7];
                    originTextMesh.color = new Color32(26, 88, 151, 255);
                }
                originMaterial = renderer.material;
                isOriginShaderGood = true;
            }
            if (!isOutlineShaderGood && outlineTextMesh.font != gfxData.Fonts[1]) {
                outlineTextMesh.font = gfxData.Fonts[1];
                Renderer rend = outlineObject.GetComponent<Renderer>();
                rend.material = gfxData.Fonts[1].material;
                rend.material.shader = gfxData.Shaders[7];
                outlineMaterial = rend.material;
                outlineTextMesh.color = Color.white;
                isOutlineShaderGood = true;
            }
        }
        /// <summary>
        /// Resources the GfxData.
        /// </summary>
        private void ResourceGfxData() {
            // The lookup is retried only for about 10 seconds of accumulated frame time, then an
            // error is logged once. After that timerGfxData is 0 and no further lookups are made.
            if (!gfxData && timerGfxData > 0) {
                timerGfxData -= Time.deltaTime;
                gfxData = GfxData.Instance; // get reference, yes.
                if (timerGfxData < 0) {
                    timerGfxData = 0;
                    Debug.LogError("GfxData static not found. Is the \"GfxData\" resource loadad in this scene?\n");
                }
            }
            // Zeroing the timer stops further lookups once a reference has been found.
            if (gfxData && timerGfxData > 0) {
                timerGfxData = 0;
                // ok, have it.
            }
        }
        /// <summary>
        /// Sets the common parameters for renderers.
        /// </summary>
        /// <param name="rend">The renderer.</param>
        /// <param name="isCastingShadows">If set to <c>true</c> makes rend capable of casting shadows.</param>
        private void RendererSafeSettings(Renderer rend, bool isCastingShadows) {
            rend.shadowCastingMode = isCastingShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            rend.receiveShadows = false;
            rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        }

        private void Start() {
            ResourceGfxData(); //just get gfxData referenced
            // Scenes without an active GfxData skip this step. Update then keeps retrying through
            // ResourceGfxData.
            if (gfxData) { OutlineInitialize(); } // shortcut! inactive scenes wont reference this
        }

        private void Update() {
            if (isViable && gfxData) {
                if (originTextMesh.text != outlineTextMesh.text) {
                    outlineTextMesh.text = originTextMesh.text;
                }
                // The outline sits fontZOffset behind the origin text along z. For example, 0 +
                // 0.01 gives 0.01.
                if (originTextMesh.offsetZ != outlineTextMesh.offsetZ - fontZOffset) {
                    outlineTextMesh.offsetZ = originTextMesh.offsetZ + fontZOffset;
                }
                if (originTextMesh.characterSize != outlineTextMesh.characterSize) {
                    outlineTextMesh.characterSize = originTextMesh.characterSize;
                }
                if (originTextMesh.fontSize != outlineTextMesh.fontSize) {
                    outlineTextMesh.fontSize = originTextMesh.fontSize;
                }
                // TextMesh colour is copied into the material's _Color, so the text shader
                // presumably reads the colour from the material rather than from vertex colour.
                if (isOriginShaderGood && originMaterial.GetColor("_Color") != originTextMesh.color) {
                    originMaterial.SetColor("_Color", originTextMesh.color);
                }
                if (isOutlineShaderGood && outlineMaterial.GetColor("_Color") != outlineTextMesh.color) {
                    outlineMaterial.SetColor("_Color", outlineTextMesh.color);
                }
                // non vital updates
                timerNonVitalUpdates += Time.deltaTime * 10.0f;
                if (timerNonVitalUpdates >= 1.0f) {
                    // Taking the modulo keeps any leftover time rather than resetting to zero, so
                    // the checks do not drift.
                    timerNonVitalUpdates %= 1f;
                    if (originTextMesh.lineSpacing != outlineTextMesh.lineSpacing) {
                        outlineTextMesh.lineSpacing = originTextMesh.lineSpacing;
                    }
                    if (originTextMesh.anchor != outlineTextMesh.anchor) {
                        outlineTextMesh.anchor = originTextMesh.anchor;
                    }
                    if (originTextMesh.alignment != outlineTextMesh.alignment) {
                        outlineTextMesh.alignment = originTextMesh.alignment;
                    }
                    if (originTextMesh.tabSize != outlineTextMesh.tabSize) {
                        outlineTextMesh.tabSize = originTextMesh.tabSize;
                    }
                    if (originTextMesh.fontStyle != outlineTextMesh.fontStyle) {
                        outlineTextMesh.fontStyle = originTextMesh.fontStyle;
                    }
                    if (originTextMesh.richText != outlineTextMesh.richText) {
                        outlineTextMesh.richText = originTextMesh.richText;
                    }
                    // shortcut reached, keep checking until ok
                    if (!gfxData.Fonts[0]) { Debug.LogError("Bada standard font is missing from gfxData"); }
                    if (!gfxData.Fonts[1]) { Debug.LogError("Bada bold or outline font is missing from gfxData"); }
                    if (!gfxData.Shaders[7]) { Debug.LogError("Textshader is missing from gfxData"); }
                    // The outline is activated on the first slow tick, after its text and size
                    // have already matched the origin.
                    outlineObject.SetActive(true);
                }
            } else if (!gfxData) {
                ResourceGfxData();
                // GfxData may start after this component; once found, the outline is set up as in Start.
                if (gfxData) { OutlineInitialize(); }
            }
        }
    }
}
