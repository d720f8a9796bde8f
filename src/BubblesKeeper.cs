using UnityEngine;
using System;

namespace Effects {
    /// <summary>
    /// Keeps track of the fixed bubble pool
    /// </summary>
    public class BubblesKeeper : MonoBehaviour {
        /// <summary>
        /// The set poolsize.
        /// </summary>
        [SerializeField, Tooltip("The set poolsize.")] private int poolSize = 2;
        /// <summary>
        /// The object references to generated particle emiters (GameObjects).
        /// </summary>
        [SerializeField, Tooltip("The object references to generated particle emiters (GameObjects).")] private GameObject[] bubbles;
        /// <summary>
        /// The speed of wich particles move up and down.
        /// </summary>
        [SerializeField, Range(0, 0.05f), Tooltip("The speed of wich particles move up and down.")] private float animationSpeed = 0.015f;
        /// <summary>
        /// How close to the ellipse that particles should be iterated.
        /// </summary>
        [SerializeField, Range(0, 0.4f), Tooltip("How close to the ellipse that particles should be iterated.")] private float ellipsePadding = 0.11f;
        /// <summary>
        /// Padding (distance) between particles drawn from texture mapping.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("Padding (distance) between particles drawn from texture mapping.")] private float particlePadding = 0.1f;
        /// <summary>
        /// A deadspace to avoid floatprecision issues.
        /// </summary>
        [SerializeField, Range(0, 0.01f), Tooltip("A deadspace to avoid floatprecision issues.")] private float boundPrecision = 0.003f;
        /// <summary>
        /// The speed particles move up and down.
        /// </summary>
        [SerializeField, Range(0.001f, 5), Tooltip("The speed particles move up and down.")] private float boundAnimationSpeed = 1.2f;
        private int particleCount;
        /// <summary>
        /// General scale of particles.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("General scale of particles.")] private float particleScale = 0.811f;
        /// <summary>
        /// The point where particles are set to zero if below value.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("The point where particles are set to zero if below value.")] private float particleCutoff = 0.141f;
        /// <summary>
        /// Minimum scale of particles in range.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("Minimum scale of particles in range.")] private float particleScaleMin = 0.0f;
        /// <summary>
        /// Minimum scale of particles in range.
        /// </summary>
        [SerializeField, Range(0f, 1f), Tooltip("Minimum scale of particles in range.")] private float cloudScaleMin = 0.35f;
        /// <summary>
        /// Simple starttimer for particles, so they don't sync up in animation.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("Simple starttimer for particles, so they don't sync up in animation.")] private float cloudWiggleOffset = 1.0f;
        /// <summary>
        /// The wiggling speed.
        /// </summary>
        [SerializeField, Range(0, 1), Tooltip("The wiggling speed.")] private float cloudWiggleSpeed = 0.084f;
        /// <summary>
        /// The maximum distance aparticel can wiggle.
        /// </summary>
        [SerializeField, Range(0, 0.1f), Tooltip("The maximum distance aparticel can wiggle.")] private float cloudWiggleLength = 0.0233f;
        /// <summary>
        /// How far a particle can wiggle up and down. Like wavelength.
        /// </summary>
        [SerializeField, Range(0, 0.2f), Tooltip("How far a particle can wiggle up and down. Like wavelength.")] private float cloudSqueeze = 0.1127f;
        /// <summary>
        /// Distance between collider sides and space where particles are rendered.
        /// </summary>
        [SerializeField, Range(0f, 1f), Tooltip("Distance between collider sides and space where particles are rendered.")] private float colliderPadding = 0.6f;
        private float clockCloud;
        private float clockShader;
        private int screenHeightLast;
        private Vector3[] pPosBuffer;
        private float[] pScaleBuffer;
        private Color32[] noiseBuffer;

        /// <summary>
        /// Gets or sets the bubbles.
        /// </summary>
        /// <value>The bubbles.</value>
        public GameObject[] Bubbles { get { return bubbles; } set { bubbles = value; } }
        /// <summary>
        /// Gets the pool size.
        /// </summary>
        /// <value>The pool size.</value>
        public int PoolSize { get { return this.poolSize; } }
        /// <summary>
        /// Gets the bound animation speed.
        /// </summary>
        /// <value>The bound animation speed.</value>
        public float BoundAnimationSpeed { get { return boundAnimationSpeed; } }
        /// <summary>
        /// Gets the particle count.
        /// </summary>
        /// <value>The particle count.</value>
        public int ParticleCount { get { return particleCount; } }
        public float EllipsePadding { get { return this.ellipsePadding; } }
        /// <summary>
        /// Gets the particle scale min.
        /// </summary>
        /// <value>The particle scale min.</value>
        public float ParticleScaleMin { get { return this.particleScaleMin; } }
        /// <summary>
        /// Gets the particle scale.
        /// </summary>
        /// <value>The particle scale.</value>
        public float ParticleScale { get { return this.particleScale; } }
        /// <summary>
        /// Gets the particle cutoff.
        /// </summary>
        /// <value>The particle cutoff.</value>
        public float ParticleCutoff { get { return this.particleCutoff; } }
        /// <summary>
        /// Gets the particle padding.
        /// </summary>
        /// <value>The particle padding.</value>
        public float ParticlePadding { get { return this.particlePadding; } }
        /// <summary>
        /// Gets the bound precision.
        /// </summary>
        /// <value>The bound precision.</value>
        public float BoundPrecision { get { return this.boundPrecision; } }
        /// <summary>
        /// Gets the cloud clock timer (0 to 1).
        /// </summary>
        /// <value>The cloud clock.</value>
        public float ClockCloud { get { return this.clockCloud; } }
        /// <summary>
        /// Gets the cloud wiggle offset.
        /// </summary>
        /// <value>The cloud wiggle offset.</value>
        public float CloudWiggleOffset { get { return this.cloudWiggleOffset; } }
        /// <summary>
        /// Gets the cloud wiggle length.
        /// </summary>
        /// <value>The cloud wiggle length.</value>
        public float CloudWiggleLength { get { return this.cloudWiggleLength; } }
        /// <summary>
        /// Gets the cloud squeeze.
        /// </summary>
        /// <value>The cloud squeeze.</value>
        public float CloudSqueeze { get { return this.cloudSqueeze; } }
        /// <summary>
        /// Gets the cloud scale min.
        /// </summary>
        /// <value>The cloud scale min.</value>
        public float CloudScaleMin { get { return this.cloudScaleMin; } }
        /// <summary>
        /// Gets the collider padding.
        /// </summary>
        /// <value>The collider padding.</value>
        public float ColliderPadding { get { return this.colliderPadding; } }

        private void Update() {
            BubblesUpdate();
        }
        /// <summary>
        /// Initializes and updates pool of bubbles (effect).
        /// 
        /// To start: Call initializes and updates your pool of bubbles every frame.
        /// </summary>
        private void BubblesUpdate() {
            // The pool is built only while bubbles is null or empty, so this runs every frame
            // until GfxData.Instance exists and then becomes a no-op; assigning an empty array
            // through Bubbles rebuilds the whole pool.
            BubblesInit();
            clockCloud += Time.deltaTime * cloudWiggleSpeed;
            // Both clocks wrap into the range [0,1) so their float precision does not degrade over
            // a long session.
            clockCloud = Mathf.Repeat(clockCloud, 1);
            clockShader += Time.unscaledDeltaTime * animationSpeed;
            clockShader = Mathf.Repeat(clockShader, 1);
            // The shader clock uses unscaled time, so it keeps running while Time.timeScale is 0.
            // The cloud clock above uses scaled time and stops.
            Shader.SetGlobalFloat("_timeOffset", this.clockShader);
        }
        /// <summary>
        /// Initializes the pool of bubbles (effect).
        /// Scans the required GfxData object for resource references if undefined.
        /// </summary>
        private void BubblesInit() {
            if (GfxData.Instance) {
                if (bubbles == null || bubbles.Length == 0) {
                    GfxData gfxData = GfxData.Instance;
                    bubbles = new GameObject[poolSize];
                    particleCount = 0;
                    Texture2D noiseMap = gfxData.Textures[3];
                    noiseBuffer = noiseMap.GetPixels32(0);
                    int particleMaxCount = noiseBuffer.Length;
                    int texWidth = noiseMap.width;
                    // A pixel count for what is above pad (percentage of 255).
                    for (int i = 0; i < particleMaxCount; i++) {
                        // A pixel counts as a particle only if its red channel is nonzero and at
                        // least particleCutoff of 255. With the default cutoff 0.141, red must be
                        // 36 or more (35/255 is about 0.137). This test must stay identical to the
                        // one in the second pass, or the buffers sized from this count will
                        // overflow or leave empty slots.
                        if (noiseBuffer[i].r > 0 && noiseBuffer[i].r / 255f >= particleCutoff) {
                            particleCount++;
                        }
                    }
                    // Two passes are made so the position and scale arrays can be sized exactly
                    // before they are filled.
                    pPosBuffer = new Vector3[particleCount];
                    pScaleBuffer = new float[particleCount];
                    particleCount = 0;
                    int halfSize = noiseMap.width / 2;
                    for (int i = 0; i < particleMaxCount; i++) {
                        if (noiseBuffer[i].r > 0 && noiseBuffer[i].r / 255f >= particleCutoff) {
                            // Pixels are stored row by row, so i % width gives the column and i /
                            // width gives the row. Both are shifted by half the width so the cloud
                            // is centred on the bubble. For example, on a 64-wide texture, index
                            // 130 maps to (2-32, 2-32) = (-30, -30).
                            pPosBuffer[particleCount].x = ((i % texWidth) - halfSize);
                            // The vertical offset is centred with the width as well, so only a
                            // square texture is centred on both axes.
                            pPosBuffer[particleCount].y = ((i / texWidth) - halfSize);
                            // Scale is the normalised red value, so it is always between
                            // particleCutoff and 1.
                            pScaleBuffer[particleCount] = noiseBuffer[i].r / 255f;
                            particleCount++;
                        }
                    }
                    //ok we have particles lined up, moving on...
                    Camera cam = Camera.main;
                    // One cloud material is shared by every bubble in the pool. It is null if any
                    // required asset is missing.
                    Material cloudMat = BubblesMaterial();
                    for (int j = 0; j < poolSize; j++) {
                        bubbles[j] = new GameObject("__bubble");
                        // Bubbles are children of the main camera at 10 units in front of it, so
                        // they follow the view. This throws if no camera is tagged MainCamera.
                        bubbles[j].transform.parent = cam.transform;
                        bubbles[j].transform.localPosition = new Vector3(0, 0, 10);
                        bubbles[j].SetActive(false);
                        TextMesh tm = bubbles[j].AddComponent<TextMesh>();
                        tm.text = "";
                        tm.color = new Color32(0, 153, 184, 255);
                        tm.anchor = TextAnchor.MiddleCenter;
                        tm.alignment = TextAlignment.Center;
                        // A small negative z-offset draws the text just in front of its cloud.
                        tm.offsetZ = -0.001f;
                        tm.characterSize = 0.055f;
                        tm.fontSize = 50;
                        tm.font = gfxData.Fonts[0];
                        tm.lineSpacing = 1.0f;
                        Renderer rend = bubbles[j].GetComponent<Renderer>();
                        rend.material = gfxData.Fonts[0].material;
                        // Assigning renderer.material creates a per-bubble copy of the font
                        // material, so changing the shader does not alter the font asset itself.
                        rend.material.shader = gfxData.Shaders[7];
                        BubblesRenderer(bubbles[j].GetComponent<MeshRenderer>());
                        GameObject cloud = new GameObject("__cloud");
                        cloud.transform.parent = bubbles[j].transform;
                        cloud.transform.localPosition = Vector3.zero;
                        BubblesCloud currCloud = cloud.AddComponent<BubblesCloud>();
                        // Each cloud gets its own copies of the particle arrays, so one cloud can
                        // change its data without affecting the others.
                        currCloud.ParticlesPos = new Vector3[particleCount];
                        currCloud.ParticlesScale = new float[particleCount];
                        for (int i = 0; i < particleCount; i++) {
                            currCloud.ParticlesPos[i] = pPosBuffer[i];
                            currCloud.ParticlesScale[i] = pScaleBuffer[i];
                        }
                        // CloudInject has to run before the MeshRenderer and material are added,
                        // as the call-site note requires.
                        currCloud.CloudInject(this); // always call before creating material!
                        MeshRenderer cloudRend = cloud.AddComponent<MeshRenderer>();
                        cloudRend.material = cloudMat;
                        BubblesRenderer(cloudRend);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the cloud material.
        /// </summary>
        /// <returns>The material.</returns>
        private Material BubblesMaterial() {
            GfxData gfxData = GfxData.Instance;
            // Only shader 6 and textures 0 and 1 are checked. Texture 2 is assigned without a
            // check.
            if (!gfxData.Shaders[6] || !gfxData.Textures[0] || !gfxData.Textures[1]) {
                Debug.LogError("Cloud-assets not found, check GfxData.\n");
                return null;
            }
            // A new Material is created on every call, so this should be called once per pool
            // build.
            Material cloudMat = new Material(gfxData.Shaders[6]);
            cloudMat.SetTexture("_MainTex", gfxData.Textures[0]);
            cloudMat.SetTexture("_NoiseTex", gfxData.Textures[1]);
            cloudMat.SetTexture("_AlphaTex", gfxData.Textures[2]);
            cloudMat.name = "__cloud";
            return cloudMat;
        }

        /// <summary>
        /// Character size is scaled linearly with screen height, for example 0.001 × 1080 = 1.08.
        /// It is only reapplied when the height changes.
        /// </summary>
        private void BubblesScreenCheck() {
            // if screenwidth gets smaller, bubbles will be on top of ship, due to relative size.
            // this should make it a bit impossible
            float charSizeSet = 0.001f;
            int screenH = Screen.height;
            if (screenHeightLast != screenH) {
                screenHeightLast = screenH;
                for (int i = 0; i < poolSize; i++) {
                    bubbles[i].GetComponent<TextMesh>().characterSize = charSizeSet * screenH;
                }
            }
        }
        /// <summary>
        /// Sets the common parameters for particle materials.
        /// </summary>
        /// <param name="rend">The renderer.</param>
        private void BubblesRenderer(Renderer rend) {
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            rend.receiveShadows = false;
            rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        }
    }
}
