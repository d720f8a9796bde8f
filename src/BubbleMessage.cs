/*
 * Builds and animates a camera-facing message bubble. Nothing is built until the shared GfxData
 * resource is found. The first Update after that creates child objects for a particle background,
 * a particle cluster, an outlined text pair and an optional image, then applies default settings
 * through BubbleUpdateSettings. A 64x64 particle map chosen by bubbleType is scanned into
 * per-particle offsets and scales. ParticlesCompute turns those into quad vertices at a steady 60
 * steps per second. ParticlesUpdate pushes them to the meshes, turns the bubble toward the camera
 * and syncs colors and image up to 45 times per second, and OnDestroy releases the meshes and
 * materials created here.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

namespace Effects
{
    public class BubbleMessage : MonoBehaviour
    {
        /// <summary>
        /// Chooses what BubbleTypeLoad reads. Thought loads index 0 of both texture arrays and
        /// Speech loads index 1. None loads nothing, so whatever particles were last loaded stay in
        /// place.
        /// </summary>
        internal enum BubbleType
        {
            None,
            Thought,
            Speech
        }

        // User assigned
        [SerializeField]
        [Tooltip("A tecture representation of placement and scale of particles.")]
        private Texture2D[] particleMaps;
        /// <summary>
        /// Indexed by the same number as particleMaps in BubbleTypeLoad, and the chosen texture
        /// goes on both the cluster and the background materials.
        /// </summary>
        [SerializeField]
        [Tooltip("An image that represent individual particles.")]
        private Texture2D[] particles;
        /// <summary>
        /// Fixes the length of every per-particle array and of both meshes on the first Update, so
        /// later edits do not resize them. Each particle costs four vertices and six triangle
        /// indices, and BubbleTypeLoad clamps the particle count to this value.
        /// </summary>
        [SerializeField]
        [Range(1f, 200f)]
        [Tooltip("How many particles this emitter should allocate at maximum.")]
        private int particleAllocated = 100;
        /// <summary>
        /// Compared with the red channel (0 to 255) of each map pixel in BubbleTypeLoad. Pixels
        /// below it place no particle, and pure black pixels place none even at a cutoff of 0.
        /// </summary>
        [SerializeField]
        [Range(0f, 255f)]
        [Tooltip("The point on wich a particle is not readed from its particlemap.")]
        private int particleCutoff = 36;
        /// <summary>
        /// Multiplies each particle's offset, which is measured in map pixels from the map centre,
        /// so 0.5 puts neighbouring pixels half a unit apart.
        /// </summary>
        [SerializeField]
        [Range(0f, 3f)]
        [Tooltip("Space between loaded particles.")]
        private float particlesSpacing = 0.5f;
        /// <summary>
        /// Multiplies the per-pixel scale read from the red channel to give the side length of each
        /// cluster quad.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        [Tooltip("General particle scale.")]
        private float particlesScaleGeneral = 1f;
        [SerializeField]
        [Range(0f, 0.4f)]
        [Tooltip("Padding surrounding the cloud of particles generated.")]
        private float ellipsePadding = 0.11f;
        /// <summary>
        /// Shown on the image quad when set; ParticlesUpdate keeps the quad inactive while this is
        /// null.
        /// </summary>
        [SerializeField]
        [Tooltip("Is this thoughtbubble containing this image rather than text.")]
        private Texture2D imageApplied = null;
        /// <summary>
        /// Compared with bubbleTypeLast every frame, so a change here or through CurrentBubbleType
        /// reloads the particle map on the next Update.
        /// </summary>
        [SerializeField]
        [Tooltip("A set ID for this emitter setup.")]
        private BubbleType bubbleType = BubbleType.None;

        // Self assigned
        private float gfxDataTimer = 10;
        /// <summary>
        /// Supplies the shaders and fonts. While it is null, Update only polls for it, and
        /// gfxDataTimer holds the remaining seconds of polling.
        /// </summary>
        private GfxData gfxData = null;

        private BubbleType bubbleTypeLast = BubbleType.None;
        /// <summary>
        /// Map pixel index each loaded particle was read from.
        /// </summary>
        private int[] particlesIndex;
        /// <summary>
        /// Number of live particles. Quads at or past this index are left collapsed by
        /// BubbleTypeLoad and skipped by ParticlesCompute.
        /// </summary>
        private int particleCount;
        private float[] particlesScale;
        /// <summary>
        /// Fractional step accumulators for ParticlesQueueing, counted in compute and update ticks
        /// rather than seconds.
        /// </summary>
        private float timeUntilCompute = 0;
        private float timeUntilUpdate = 0;
        private Mesh backgroundMesh;
        private Mesh clusterMesh;
        /// <summary>
        /// Per-particle centre in map pixels relative to the map centre, from -32 to 31 on each
        /// axis.
        /// </summary>
        private Vector2[] particlesOffset;
        /// <summary>
        /// Filled by ParticlesCompute and handed to the meshes by ParticlesUpdate, four entries per
        /// particle.
        /// </summary>
        private Vector3[] backgroundVertices;
        private Vector3[] clusterVertices;
        Material backgroundMaterial, particleMaterial;

        private Transform cameraTransform;
        private Color32[] textureBuffer;

        private BoxCollider mainCollider;


        /// <summary>
        /// Last colors set on the text and outline materials. ParticlesUpdate calls SetColor only
        /// when a TextMesh color differs from these.
        /// </summary>
        Color textColorlast = Color.white;
        Color outlineColorlast = Color.black;
        Material textMaterial, outlineMaterial;
        Renderer textRenderer;
        TextMesh textComponent, outlineComponent;
        GameObject imageObject;
        Material imageMaterial;
        Mesh imageMesh;
        /// <summary>
        /// Last texture put on imageMaterial; a mismatch with imageApplied makes ParticlesUpdate
        /// reassign it.
        /// </summary>
        Texture2D imageAppliedLast = null;

        /// <summary>
        /// Write-only; the new type takes effect on the next Update through ParticlesUpdateType.
        /// </summary>
        internal BubbleType CurrentBubbleType
        {
            set
            {
                bubbleType = value;
            }
        }

        public float EllipsePadding
        {
            get { return ellipsePadding; }
            set
            {
                ellipsePadding = value;
            }
        }

        /// <summary>
        /// Writes into objects made on the first Update, so the text, outline and particle
        /// materials must already exist and textValue must be non-null. Colors always apply. A
        /// fontSize or characterSize of zero or less, an empty textValue, and a null image each
        /// keep the current value. The last-color fields are refreshed here so ParticlesUpdate does
        /// not set the same color again.
        /// </summary>
        public void BubbleUpdateSettings(Color text, Color outline, Color blend, Color blendBackground, int fontSize, float characterSize, string textValue, Texture2D image)
        {
            // Assign text and outline colors
            textColorlast = text;
            textMaterial.SetColor("_Color", text);
            textComponent.color = text;
            outlineColorlast = outline;
            outlineMaterial.SetColor("_Color", outline);
            outlineComponent.color = outline;

            // Read requested size from parameters
            if (fontSize > 0)    // -1 means nothing
            {
                textComponent.fontSize = fontSize;
                outlineComponent.fontSize = fontSize;
            }
            if (characterSize > 0.0f)
            {
                textComponent.characterSize = characterSize;
                outlineComponent.characterSize = characterSize;
            }

            // Text update
            if (textValue.Length > 0)
            {
                textComponent.text = textValue;
                outlineComponent.text = textValue;
            }

            // Particle color
            particleMaterial.color = blend;
            backgroundMaterial.color = blendBackground;

            // Image update
            if (image && image != imageApplied)
            {
                // The new image reaches imageMaterial on the next ParticlesUpdate, which compares
                // it with imageAppliedLast; passing null never clears an image already set.
                imageApplied = image;
            }
        }

        // Main Update
        void Update()
        {
            // Resources polls for about ten seconds of frame time and then stops. If GfxData never
            // arrives, every later Update returns here.
            if (!gfxData)
            {
                Resources();
                return;
            }

            // Was the component ever created
            if (!clusterMesh)
            {
                // clusterMesh doubles as the built flag because CreateClusterObject assigns it.
                // Camera.main must exist here, since its transform is cached for turning the
                // bubble toward the camera.
                cameraTransform = Camera.main.transform;
                mainCollider = gameObject.AddComponent<BoxCollider>();

                MeshFilter backgroundFilter = CreateBackgroundObject();
                MeshFilter clusterFilter = CreateClusterObject();

                // Four vertices per quad. The per-particle arrays get this length too, but only
                // their first particleAllocated entries are used.
                int particlesTotal = particleAllocated * 4;

                particlesOffset = new Vector2[particlesTotal];
                particlesScale = new float[particlesTotal];
                particlesIndex = new int[particlesTotal];
                clusterVertices = new Vector3[particlesTotal];
                backgroundVertices = new Vector3[particlesTotal];
                Vector2[] uv = new Vector2[particlesTotal];
                int[] triangles = new int[particleAllocated * 6];


                for (int i = 0; i < particleAllocated; i++)
                {
                    // Each quad's corners run bottom-left, top-left, top-right, bottom-right,
                    // matching the vertex layout in ParticlesCompute.
                    int SetID = i * 4;

                    uv[SetID].x = 0;
                    uv[SetID].y = 0;
                    uv[SetID + 1].x = 0;
                    uv[SetID + 1].y = 1;
                    uv[SetID + 2].x = 1;
                    uv[SetID + 2].y = 1;
                    uv[SetID + 3].x = 1;
                    uv[SetID + 3].y = 0;

                    // Two triangles per quad, (3,1,2) and (3,0,1) relative to the quad's first
                    // vertex. For particle 2, SetID is 8 and the indices are 11,9,10,11,8,9. Both
                    // wind clockwise seen from local -Z, the side turned toward the camera.
                    int offset = (i * 6);

                    triangles[offset] = 3 + SetID;
                    triangles[offset + 1] = 1 + SetID;
                    triangles[offset + 2] = 2 + SetID;
                    triangles[offset + 3] = 3 + SetID;
                    triangles[offset + 4] = 0 + SetID;
                    triangles[offset + 5] = 1 + SetID;
                }
                // Vertices go in before triangles because Unity checks triangle indices against
                // the current vertex count. Every vertex starts at the origin, so nothing shows
                // until a map is loaded and computed.
                clusterMesh.vertices = clusterVertices;
                clusterMesh.uv = uv;
                clusterMesh.triangles = triangles;
                clusterMesh.normals = new Vector3[particlesTotal];
                clusterFilter.mesh = clusterMesh;

                // The background mesh shares the uv and triangle arrays; only its vertex positions
                // differ.
                backgroundMesh.vertices = backgroundVertices;
                backgroundMesh.uv = uv;
                backgroundMesh.triangles = triangles;
                backgroundMesh.normals = new Vector3[particlesTotal];
                backgroundFilter.mesh = backgroundMesh;

                // Must run before BubbleUpdateSettings below, which writes to the text, outline
                // and image objects' materials.
                CreateTextObjects();
                CreateImageObject();
                // Default settings - for test purposes
                BubbleUpdateSettings(new Color32(24, 217, 255, 255), new Color32(0, 53, 99, 255), new Color32(255, 255, 255, 255), new Color32(7, 43, 75, 255), 90, 0.08f, "Hello", imageApplied);
            }


            // The type change is handled before queueing, so a newly loaded map is computed in the
            // same frame.
            ParticlesUpdateType();
            ParticlesQueueing();
        }

        private void ParticlesUpdateType()
        {
            if (bubbleTypeLast != bubbleType)
            {
                bubbleTypeLast = bubbleType;

                switch (bubbleType)
                {
                    case BubbleType.Thought:
                        BubbleTypeLoad(0, 0);
                        break;
                    case BubbleType.Speech:
                        BubbleTypeLoad(1, 1);
                        break;
                }

            }
        }

        // Calls ParticlesCompute and ParticlesUpdate at optimized intervals
        private void ParticlesQueueing()
        {
            // Particle Compute queue
            timeUntilCompute += Time.deltaTime * 60;
            // Fixed 60 Hz stepping in which each whole unit runs one ParticlesCompute. At
            // deltaTime 0.05 the sum reaches 3, so three steps run, and any fraction carries over.
            while (timeUntilCompute >= 1)
            {
                // Read deltatime
                ParticlesCompute();
                timeUntilCompute--;
            }

            // Capped at one update per frame. Mathf.Repeat keeps only the fraction, so at
            // deltaTime 0.05 a sum of 2.25 gives one update and leaves 0.25.
            timeUntilUpdate += Time.deltaTime * 45;
            if (timeUntilUpdate >= 1)
            {
                ParticlesUpdate();
                timeUntilUpdate = Mathf.Repeat(timeUntilUpdate, 1);
            }
        }

        /// <summary>
        /// Creates the child holding the enlarged background quads at the parent's origin, with
        /// _AlphaOnly set on its material. The mesh is only named here and gets its data in Update.
        /// </summary>
        private MeshFilter CreateBackgroundObject()
        {
            // Now duplicate the object in wich the script was attached to so we can render the particles. Move it in front of the main object.
            GameObject backGround = new GameObject("__background")
            {
                transform = { parent = this.transform }
            };

            MeshRenderer renderer = backGround.AddComponent<MeshRenderer>();
            // When the shader is missing, the error is logged and backgroundMaterial stays
            // unassigned.
            if (!gfxData.ShaderParticleAlpha)
            {
                Debug.LogError("Shader Particle Transparent Blend is missing from the GfxData bundle.\n");
            }
            else
            {
                // Create a new material using the referenced shader
                backgroundMaterial = new Material(gfxData.ShaderParticleAlpha);
                backgroundMaterial.SetFloat("_AlphaOnly", 1);
                renderer.material = backgroundMaterial;
            }

            // Add mesh filter for mesh creation
            MeshFilter filter = backGround.AddComponent<MeshFilter>();

            backgroundMesh = new Mesh() { name = "__backgroundMesh" };
            return filter;
        }


        /// <summary>
        /// Places the cluster 0.01 in front of the background. Once ParticlesUpdate aligns the
        /// bubble's forward with the camera, local -Z points at the viewer, so smaller local z
        /// draws nearer.
        /// </summary>
        private MeshFilter CreateClusterObject()
        {
            // Now duplicate the object in wich the script was attached to so we can render the particles. Move it in front of the main object.
            GameObject cluster = new GameObject("__cluster")
            {
                transform =
                {
                    parent = this.transform,
                    localPosition = new Vector3(0, 0, -0.01f)
                }
            };
            MeshRenderer renderer = cluster.AddComponent<MeshRenderer>();
            if (!gfxData.ShaderParticleAlpha)
            {
                Debug.LogError("Shader Particle Transparent Blend is missing from the GfxData bundle.\n");
            }
            else
            {
                // Create a new material using the referenced shader
                particleMaterial = new Material(gfxData.ShaderParticleAlpha);
                renderer.material = particleMaterial;
            }

            // Add mesh filter for mesh creation
            MeshFilter filter = cluster.AddComponent<MeshFilter>();

            clusterMesh = new Mesh() { name = "__clusterMesh" };
            return filter;
        }

        /// <summary>
        /// Stacks the outline at z -0.02 and the text at z -0.03, in front of both particle layers.
        /// The outline uses font 1 and the text uses font 0 of gfxData.Fonts.
        /// </summary>
        private void CreateTextObjects()
        {
            // Create the text game objects
            // Outline
            GameObject objectOutline = new GameObject("__textOutline");
            objectOutline.transform.parent = this.transform;
            objectOutline.transform.localPosition = new Vector3(0, 0, -0.02f);
            outlineComponent = TextMeshGenerate(objectOutline, 1, ref outlineMaterial);

            // Text
            GameObject textObject = new GameObject("__text");
            textObject.transform.parent = this.transform;
            textObject.transform.localPosition = new Vector3(0, 0, -0.03f);
            textComponent = TextMeshGenerate(textObject, 0, ref textMaterial);

            // Its bounds set the collider size in ParticlesCompute.
            textRenderer = textComponent.GetComponent<Renderer>();
        }

        /// <summary>
        /// Puts a unit quad at the text's depth. imageApplied may be null here, and ParticlesUpdate
        /// then keeps the object inactive.
        /// </summary>
        private void CreateImageObject()
        {
            // Create image game object
            imageObject = new GameObject("__image");
            imageObject.transform.parent = this.transform;
            imageObject.transform.localPosition = new Vector3(0, 0, -0.03f);
            QuadCreate(imageObject, ref imageMesh, ref imageMaterial);
            imageMaterial.SetTexture("_MainTex", imageApplied);
        }

        // Calculate particles positions
        private void ParticlesCompute()
        {
            // Only live particles are rebuilt; collapsed quads past particleCount keep what
            // BubbleTypeLoad wrote.
            for (int i = 0; i < particleCount; i++)
            {
                int SetID = i * 4;
                // Each quad is a square of side localScale centred on its scaled offset. With
                // scale 0.5, general scale 1, offset (4,-2) and spacing 0.5, the centre is (2,-1)
                // and the cluster corners sit 0.25 from it on each axis.
                float localScale = particlesScale[i] * particlesScaleGeneral;
                Vector2 offset = particlesOffset[i] * particlesSpacing;


                // Simple trick to enchange scale
                clusterVertices[SetID].x = -0.5f * localScale + offset.x;
                clusterVertices[SetID].y = -0.5f * localScale + offset.y;

                clusterVertices[SetID + 1].x = -0.5f * localScale + offset.x;
                clusterVertices[SetID + 1].y = 0.5f * localScale + offset.y;

                clusterVertices[SetID + 2].x = 0.5f * localScale + offset.x;
                clusterVertices[SetID + 2].y = 0.5f * localScale + offset.y;

                clusterVertices[SetID + 3].x = 0.5f * localScale + offset.x;
                clusterVertices[SetID + 3].y = -0.5f * localScale + offset.y;

                // Growing the side by 0.13 moves the corners in that example to 0.315 from the
                // centre, leaving a border around each cluster quad.
                localScale += 0.13f;    // Background particles are larger
                // Simple trick to enchange scale
                backgroundVertices[SetID].x = -0.5f * localScale + offset.x;
                backgroundVertices[SetID].y = -0.5f * localScale + offset.y;

                backgroundVertices[SetID + 1].x = -0.5f * localScale + offset.x;
                backgroundVertices[SetID + 1].y = 0.5f * localScale + offset.y;

                backgroundVertices[SetID + 2].x = 0.5f * localScale + offset.x;
                backgroundVertices[SetID + 2].y = 0.5f * localScale + offset.y;

                backgroundVertices[SetID + 3].x = 0.5f * localScale + offset.x;
                backgroundVertices[SetID + 3].y = -0.5f * localScale + offset.y;
            }

            // Renderer bounds are a world-space box, so the collider follows the text's size but
            // gets a fixed depth of 0.04.
            Vector3 bounds = textRenderer.bounds.size;
            mainCollider.size = new Vector3(bounds.x, bounds.y, 0.04f);
        }

        // Needs to be called at a constant rate
        private void ParticlesUpdate()
        {
            // Update mesh
            clusterMesh.vertices = clusterVertices;
            // The only place the meshes receive the positions computed by ParticlesCompute.
            backgroundMesh.vertices = backgroundVertices;

            // Rotate to match screen
            transform.LookAt(transform.position + cameraTransform.rotation * Vector3.forward, cameraTransform.rotation * Vector3.up);

            // Update colors if nessesary
            Color textColorCurrent = textComponent.color;
            // Catches colors set directly on the TextMesh components and forwards them to each
            // material's _Color.
            Color outlineColorCurrent = outlineComponent.color;
            if (textColorlast != textColorCurrent)
            {
                textColorlast = textColorCurrent;
                textMaterial.SetColor("_Color", textColorCurrent);
            }

            if (outlineColorlast != outlineColorCurrent)
            {
                outlineColorlast = outlineColorCurrent;
                outlineMaterial.SetColor("_Color", outlineColorCurrent);
            }

            // Activates or deactives imageObject
            imageObject.SetActive(imageApplied);
            // The image object above is active only while imageApplied is non-null, through
            // UnityEngine.Object's bool conversion. The texture itself is reassigned only when it
            // changed.
            if (imageAppliedLast != imageApplied)
            {
                imageAppliedLast = imageApplied;
                imageMaterial.SetTexture("_MainTex", imageApplied);
            }
        }

        // Copies one map to particlesmap and/or one of the particlemaps to the particle listing
        private void BubbleTypeLoad(int mapID,int particleID)
        {
            // Error checking
            if (particleMaps[mapID].width != 64 || particleMaps[mapID].height != 64)
            {
                // Any other size is rejected before particleCount is touched, so the previous
                // particles stay loaded.
                Debug.LogErrorFormat("Particlemap {0} was not 64x64 px.\n", mapID);
                return;
            }
            
            // Apply particle image
            particleMaterial.SetTexture("_MainTex", particles[particleID]);
            backgroundMaterial.SetTexture("_MainTex", particles[particleID]);

            // Read particle map
            int particlesLast = particleCount;
            // particlesLast keeps the old count so quads no longer in use can be collapsed below.
            particleCount = 0;
            // GetPixels32 needs a readable texture and lists rows from the bottom, so pixel i sits
            // at column i % 64, row i / 64.
            textureBuffer = particleMaps[mapID].GetPixels32();
            int last = textureBuffer.Length;
            int textureWidth = particleMaps[mapID].width;
            // Subtracting half the width centres the offsets. Pixel 0 maps to (-32,-32), and pixel
            // 2080 (column 32, row 32) maps to (0,0).
            int halfWidth = textureWidth / 2;    // Simple trick to average out
            for (int i = 0; i < last; i++)
            {
                if (textureBuffer[i].r > 0 &&       // Color channel can be missinterpreted by many texture importers, only read "red" channel
                    textureBuffer[i].r >= particleCutoff)
                {
                    // Pixels past the allocation are only counted, for the error below.
                    if (particleCount < particleAllocated)
                    {
                        particlesIndex[particleCount] = i;
                        particlesOffset[particleCount].x = (((float)i % textureWidth)) - halfWidth;
                        particlesOffset[particleCount].y = ((i / textureWidth)) - halfWidth;
                        // Red as a fraction, so red 128 gives about 0.50 before
                        // particlesScaleGeneral is applied.
                        particlesScale[particleCount] = textureBuffer[i].r / 255f;
                    }
                    particleCount++;
                }
            }

            // Clear uneeded indies
            if (particleCount < particlesLast)
            {
                // All four corners of a dropped quad go to one point at y = float.MinValue, giving
                // a zero-area quad far off screen while the mesh keeps its size.
                for (int i = particleCount; i < particlesLast; i++)
                {
                    int SetID = i * 4;

                    clusterVertices[SetID].x = 0;
                    clusterVertices[SetID].y = float.MinValue;
                    clusterVertices[SetID + 1].x = 0;
                    clusterVertices[SetID + 1].y = float.MinValue;
                    clusterVertices[SetID + 2].x = 0;
                    clusterVertices[SetID + 2].y = float.MinValue;
                    clusterVertices[SetID + 3].x = 0;
                    clusterVertices[SetID + 3].y = float.MinValue;

                    backgroundVertices[SetID].x = 0;
                    backgroundVertices[SetID].y = float.MinValue;
                    backgroundVertices[SetID + 1].x = 0;
                    backgroundVertices[SetID + 1].y = float.MinValue;
                    backgroundVertices[SetID + 2].x = 0;
                    backgroundVertices[SetID + 2].y = float.MinValue;
                    backgroundVertices[SetID + 3].x = 0;
                    backgroundVertices[SetID + 3].y = float.MinValue;
                }

            }

            // The count can exceed the allocation only through the counting above. The log reports
            // how many would be needed, then the count is clamped so ParticlesCompute stays inside
            // the arrays.
            if (particleAllocated < particleCount)
            {
                Debug.LogErrorFormat("To few particles for map[{0}], allocate {1}.\n", mapID, particleCount);
                particleCount = particleAllocated;
            }
        }

        /// <summary>
        /// Adds a centred TextMesh with default size and color, then gives its renderer the chosen
        /// font's material with ShaderText. Reading Renderer.material creates a per-renderer copy,
        /// so the shader change leaves the font's shared material alone. That copy is returned
        /// through the ref parameter and destroyed in OnDestroy.
        /// </summary>
        private TextMesh TextMeshGenerate(GameObject textGameObject, int fontElement, ref Material material)
        {
            TextMesh result = textGameObject.AddComponent<TextMesh>();
            result.text = "";
            result.color = new Color32(0, 153, 184, 255);
            result.anchor = TextAnchor.MiddleCenter;
            result.alignment = TextAlignment.Center;
            result.characterSize = 0.06f;
            result.fontSize = 90;
            result.font = gfxData.Fonts[fontElement];
            result.lineSpacing = 1;

            // TextMesh brings its own MeshRenderer, so the renderer exists here.
            BubblesRenderer(textGameObject.GetComponent<MeshRenderer>());

            // Assign our custom shader
            Renderer renderer = textGameObject.GetComponent<Renderer>();
            renderer.material = gfxData.Fonts[fontElement].material;
            renderer.material.shader = gfxData.ShaderText;
            material = renderer.material;

            return result;
        }

        private void BubblesRenderer(Renderer renderer)
        {   // Effects don't need shadows or reflections, added in unity 5.4
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
        }

        /// <summary>
        /// Polls GfxData.Instance each frame while gfxDataTimer is positive, counting it down by
        /// frame time from 10. Success zeroes the timer. Timeout logs the error and zeroes it too,
        /// so polling stops either way.
        /// </summary>
        private void Resources()
        {
            if (!gfxData && gfxDataTimer > 0)
            {
                // Countdown
                gfxDataTimer -= Time.deltaTime * 1;
                gfxData = GfxData.Instance;

                // Failed to load gfxData?
                if (gfxDataTimer < 0)
                {
                    Debug.LogError("BubbleMessage could not find: Effects.EffectsConsole.gfxData\nIs the \"GfxData\" resource loadad in this environment?\n");
                    gfxDataTimer = 0;
                }
            }

            if (gfxData && gfxDataTimer > 0)
            {
                gfxDataTimer = 0;
            }
        }

        /// <summary>
        /// Builds a one-unit quad centred on the object, with its own renderer and a new
        /// ShaderParticleAlpha material, and returns both through the ref parameters. Vertices run
        /// top-left, top-right, bottom-right, bottom-left with matching uvs, and both triangles
        /// wind clockwise from local -Z.
        /// </summary>
        private void QuadCreate(GameObject targetObject, ref Mesh mesh, ref Material material)
        {
            // Add renderer:
            MeshRenderer renderer = targetObject.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            if (!gfxData.ShaderParticleAlpha)
            {
                Debug.LogError("Shader Particle Transparent Blend is missing from GfxData.\n");
            }
            else
            {
                // Create a new material using the referenced shader
                renderer.material = new Material(gfxData.ShaderParticleAlpha);
                material = renderer.material;
            }

            MeshFilter filter = targetObject.AddComponent<MeshFilter>();
            int[] triangles = new int[6] { 0, 1, 2, 0, 2, 3 };
            Vector3[] vertices = new Vector3[4]{ new Vector3(-0.5f, 0.5f, 0), new Vector3(+0.5f, 0.5f, 0), new Vector3(+0.5f, -0.5f, 0), new Vector3(-0.5f, -0.5f, 0) };
            Vector2[] uvs = new Vector2[4] { Vector2.up, Vector2.one, Vector2.right, Vector2.zero };

            mesh = new Mesh { name = "__quad", vertices = vertices, triangles = triangles, uv = uvs };
            mesh.MarkDynamic();
            mesh.RecalculateNormals();
            filter.mesh = mesh;
        }

        /// <summary>
        /// Meshes and materials created in code are not destroyed together with their
        /// GameObjects, so they are released here.
        /// </summary>
        void OnDestroy()
        {
            Destroy(backgroundMesh);
            Destroy(clusterMesh);
            Destroy(imageMesh);
            Destroy(backgroundMaterial);
            Destroy(particleMaterial);
            Destroy(textMaterial);
            Destroy(outlineMaterial);
            Destroy(imageMaterial);
        }
    }
}
