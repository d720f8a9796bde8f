/*
 * Holds inspector-set shaders, textures, fonts and device settings, and publishes the first
 * instance to start through the static Instance property. Other effects read its assets by array
 * position, and Instance stays null until Start runs, so callers check it before use.
 */
using UnityEngine;

namespace Effects {
    public class GfxData : MonoBehaviour {
        [SerializeField, Tooltip("Shader reference.")]
        private Shader shaderParticleAlpha;
        [SerializeField, Tooltip("Shader reference.")]
        private Shader shaderText;
        /// <summary>
        /// Indexed by position elsewhere: Shaders[6] builds the cloud material and Shaders[7] is
        /// the text shader, so inspector order matters.
        /// </summary>
        [SerializeField, Tooltip("Shader references for generated materials")]
        private Shader[] shaders;
        /// <summary>
        /// Read as Textures[0] to [3] by the bubble pool; index 3 is the noise map sampled for
        /// particle positions.
        /// </summary>
        [SerializeField, Tooltip("Effect textures.")]
        private Texture2D[] textures = null;
        [SerializeField, Tooltip("Fonts and variants thereof, used in various effects.")]
        private Font[] fonts = null;
        [SerializeField, Tooltip("The generated (through test) performance value of this device.")]
        private float devicePerformance = -1;
        [SerializeField, Tooltip("The Best resolution for this device due to performance.")]
        private Vector2 deviceResolution = Vector2.zero;

        [SerializeField, Tooltip("A font used in some texteffects.")]
        private Font fontBadaRegular;
        [SerializeField, Tooltip("A font used in the outline texteffect.")]
        private Font fontBadaBold;

        private static GfxData gfxData;

        public static GfxData Instance { get { return gfxData; } internal set { gfxData = value; } }
        public Shader[] Shaders { get { return shaders; } }
        public Shader ShaderParticleAlpha { get { return this.shaderParticleAlpha; } }
        public Shader ShaderText { get { return this.shaderText; } }
        public Texture2D[] Textures { get { return textures; } }
        public Font[] Fonts { get { return fonts; } }
        /// <summary>
        /// Gets or sets the device performance.
        /// </summary>
        /// <value>The device performance.</value>
        public float DevicePerformance { get { return devicePerformance; } set { devicePerformance = value; } }
        public Vector2 DeviceResolution { get { return deviceResolution; } set { deviceResolution = value; } }
        public Font FontBadaRegular { get { return fontBadaRegular; } }
        public Font FontBadaBold { get { return fontBadaBold; } }

        /// <summary>
        /// Later instances leave Instance unchanged; OutlineTextMesh polls for about ten seconds of
        /// frame time if none has started yet.
        /// </summary>
        void Start() {
            if(Instance == null) {
                Instance = this;
            }
        }
        /// <summary>
        /// Only the registered instance clears the static, so destroying a duplicate does not unset
        /// the active one.
        /// </summary>
        void OnDestroy() {
            if(gfxData == this) {
                gfxData = null;
            }
        }
    }
}
