/*
 * Draws a wobbling particle cloud around a parent TextMesh and sizes it to the text. CloudInject
 * must run first: it builds one quad per particle from BubblesKeeper.ParticleCount, caches the
 * parent text and its renderer, and seeds wiggle phases. ParticlesPos and ParticlesScale need at
 * least that many entries before Update. Each frame, EllipsoidRadius eases an elliptical radius
 * toward the text's padded extents and squashes the text while it grows. CloudTransform places the
 * quads inside that ellipse and turns the parent toward the camera, and CloudScaleVerify collapses
 * the cloud one second after the text empties.
 */
using System;
using System.Collections.Generic;     // Generics, dictionary is a generic thing
using System.Linq;
using System.Text;                    // Using StringBuilder
using UnityEngine;

namespace Effects
{
    public class BubblesCloud : MonoBehaviour
    {
        /// <summary>
        /// Particle centres before padding is applied; only x and y are read.
        /// </summary>
        private Vector3[] particlesPos;
        /// <summary>
        /// Base scale per particle, multiplied by ParticleScale.
        /// </summary>
        private float[] particlesScale;
        private MeshFilter cloudFilter;
        private Vector3[] vertices;
        /// <summary>
        /// Random phase in [0, CloudWiggleOffset]. It is sized four per particle, but only the
        /// first particles entries are read.
        /// </summary>
        private float[] wiggleOffsets;
        private int particles;
        private BubblesKeeper bubblesKeeper;
        /// <summary>
        /// Current half-size of the ellipse. Only x and y ever change, so z stays 0, and
        /// Vector3.zero marks a collapsed cloud.
        /// </summary>
        private Vector3 radius;
        /// <summary>
        /// Radius at the last vertex rebuild.
        /// </summary>
        private Vector3 radiusLast;
        /// <summary>
        /// Last target that differed from radius by at least BoundPrecision, reused while new
        /// targets stay inside that margin.
        /// </summary>
        private Vector3 radiusBuffer;
        private Renderer textRenderer;
        private TextMesh bubbleMesh;
        /// <summary>
        /// The text's characterSize at injection; squashing is relative to this value.
        /// </summary>
        private float textSizeOriginal;
        private BoxCollider bubbleCollider;
        private Color colorTextlast;
        /// <summary>
        /// Seconds left before a cloud with empty text collapses.
        /// </summary>
        private float radiusTimer;

        public Vector3[] ParticlesPos
        {
            get { return particlesPos; }
            set { particlesPos = value; }
        }

        public float[] ParticlesScale
        {
            get { return particlesScale; }
            set { particlesScale = value; }
        }

        // Persistant params is in another script.
        public void CloudInject(BubblesKeeper reference)
        {
            // Save for using it later
            bubblesKeeper = reference;
            // The count is fixed here and every array below is sized from it, so later changes in
            // BubblesKeeper do not resize the mesh.
            particles = bubblesKeeper.ParticleCount;

            // Create the Cloud object onto the text obj
            // Cloud filter and vertices
            cloudFilter = gameObject.AddComponent<MeshFilter>();


            Mesh mesh = new Mesh();
            int particlesTotal = 4 * particles;
            vertices = new Vector3[particlesTotal];
            Vector3[] normals = new Vector3[particlesTotal];
            Vector2[] uv = new Vector2[particlesTotal];
            int[] triangles = new int[6 * particles];


            for (int i = 0; i < particles; i++)
            {
                int SetID = i * 4;
                int offset = i * 6;

                // Same quad layout as the particle meshes: triangles (3,1,2) and (3,0,1) per quad,
                // uv corners bottom-left, top-left, top-right, bottom-right.
                triangles[offset] = 3 + SetID;
                triangles[offset + 1] = 1 + SetID;
                triangles[offset + 2] = 2 + SetID;
                triangles[offset + 3] = 3 + SetID;
                triangles[offset + 4] = 0 + SetID;
                triangles[offset + 5] = 1 + SetID;

                uv[SetID].x = 0;
                uv[SetID].y = 0;
                uv[SetID + 1].x = 0;
                uv[SetID + 1].y = 1;
                uv[SetID + 2].x = 1;
                uv[SetID + 2].y = 1;
                uv[SetID + 3].x = 1;
                uv[SetID + 3].y = 0;
            }

            mesh.name = "__cloud";
            // All vertices start at the origin until the first CloudTransform.
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.normals = normals;
            mesh.RecalculateNormals();
            mesh.MarkDynamic();
            cloudFilter.mesh = mesh;
            cloudFilter.mesh.RecalculateBounds();

            // References
            bubbleMesh = transform.parent.GetComponent<TextMesh>();
            // The cloud is a child of the text object, and that parent is measured, moved and
            // rotated by the methods below.
            textSizeOriginal = bubbleMesh.characterSize;
            textRenderer = bubbleMesh.GetComponent<Renderer>();
            // Ellipse padding neads nessesary data from to be assigned from unity3d
            radius = EllipsoidRadius();                     // Default ellipse radius
            // EllipsoidRadius is called just above, once bubbleMesh, textRenderer and
            // bubblesKeeper are set. Radius components never drop below zero, so (0,-1,0) cannot
            // match and the first CloudTransform always rebuilds.
            radiusLast = -Vector3.up;                       // Not default
            bubbleCollider = gameObject.AddComponent<BoxCollider>();

            // Randomize offsets. This allows to "live" showsome "noise" on the particle positions
            wiggleOffsets = new float[particlesTotal];
            float cloudOffset = bubblesKeeper.CloudWiggleOffset;
            for (int i = 0; i < particlesTotal; i++)
            {
                wiggleOffsets[i] = UnityEngine.Random.value * cloudOffset;
            }
        }

        void Update()
        {
            CloudTransform();
            CloudScaleVerify();
        }

        // Just to make sure we vanish if needed
        private void CloudScaleVerify()
        {
            // Starts a one-second countdown on the first frame the text is empty. If text returns
            // before it ends, the remaining time is kept for the next empty spell rather than
            // reset.
            if (bubbleMesh && bubbleMesh.text.Length <= 0 && radius != Vector3.zero)
            {
                if (radiusTimer <= 0)
                {
                    radiusTimer = 1;
                }

                radiusTimer -= Time.deltaTime;
                if (radiusTimer <= 0)
                {
                    // A zero radius hides every particle in CloudTransform and keeps
                    // EllipsoidRadius from regrowing until text returns.
                    radius = Vector3.zero;
                    radiusTimer = 0;
                }
            }
        }

        // For position changes only
        // Please try to avoid heavy math in here
        private void CloudTransform()
        {

            // Read variables assigned from unity3d
            // Pulling cloud variable from player GameObject, which contains bubblesKeeper
            if (radiusLast != EllipsoidRadius() || bubblesKeeper.CloudWiggleLength > 0 || bubblesKeeper.CloudSqueeze > 0)
            {
                // Cache to verify changes (avoid computationaly expensive work unless needed)
                radiusLast = radius;

                // The condition above calls EllipsoidRadius every frame, so the radius animates
                // even without a rebuild. Vertices are rebuilt when the radius moved or when
                // wiggle or squeeze is non-zero.
                float localClock = bubblesKeeper.ClockCloud;

                for (int i = 0; i < particles; i++)
                {
                    // A triangle wave in [-1, 1], shifted per particle by its phase.
                    float particleWiggle = WaveLinear(localClock, wiggleOffsets[i]);
                    float localWiggleLength = particleWiggle * bubblesKeeper.CloudWiggleLength;
                    float localSqueeze = particleWiggle * bubblesKeeper.CloudSqueeze;
                    float particleMinScale = bubblesKeeper.ParticleScaleMin;

                    // Mesh position offsets and scale
                    float localScale = Mathf.Max(particlesScale[i] * bubblesKeeper.ParticleScale, particleMinScale);


                    // Cut of cause, empty stuff
                    if (localScale < bubblesKeeper.ParticleCutoff)
                    {
                        localScale = 0;
                    }

                    int SetID = i * 4;
                    Vector2 pos = new Vector2(particlesPos[i].x, particlesPos[i].y);
                    float halfPadding = (bubblesKeeper.ParticlePadding * 0.5f);

                    // Padding spreads positions and shifts them by half a padding, so pos (2,1)
                    // with ParticlePadding 0.4 becomes (1.0, 0.6).
                    pos = (pos * bubblesKeeper.ParticlePadding) + new Vector2(halfPadding, halfPadding);

                    // ellipse is 0 at the centre and 1 on the boundary. The factor 2 - ellipse
                    // doubles scale at the centre, keeps it on the boundary and reaches zero at 2.
                    // With radius (2,1), that point gives 0.25 + 0.36 = 0.61, a factor of 1.39.
                    float ellipse = EllipsoidRange(pos, radius);
                    float scaleReduced = localScale * Mathf.Max(1 - ellipse + 1, 0);

                    // A collapsed cloud, of zero radius, shows no particles.
                    localScale = scaleReduced < bubblesKeeper.ParticleCutoff || radius == Vector3.zero ? 0 : scaleReduced + localSqueeze;

                    // Simple trick to enchange scale
                    vertices[SetID].x = -0.5f * localScale + pos.x;
                    // Squares of side localScale around pos, raised by each particle's wiggle; a
                    // zero scale collapses the quad to a point.
                    vertices[SetID].y = -0.5f * localScale + pos.y + localWiggleLength;

                    vertices[SetID + 1].x = -0.5f * localScale + pos.x;
                    vertices[SetID + 1].y = 0.5f * localScale + pos.y + localWiggleLength;

                    vertices[SetID + 2].x = 0.5f * localScale + pos.x;
                    vertices[SetID + 2].y = 0.5f * localScale + pos.y + localWiggleLength;

                    vertices[SetID + 3].x = 0.5f * localScale + pos.x;
                    vertices[SetID + 3].y = -0.5f * localScale + pos.y + localWiggleLength;
                }

                // Update Cloud mesh
                cloudFilter.mesh.vertices = vertices;                                                   // Change position of cloud mesh based on cached vertices
                // The collider spans the full ellipse width and height plus ColliderPadding, with
                // a fixed depth of 0.25.
                Vector3 ellipseSize = new Vector3(radius.x * 2 + bubblesKeeper.ColliderPadding, radius.y * 2 + bubblesKeeper.ColliderPadding, 0.25f);    // Update collider
                bubbleCollider.size = ellipseSize;

                // Apply wiggle based on inherited speed and strength
                float cloudWiggle = WaveLinear(localClock, wiggleOffsets[0]) * bubblesKeeper.CloudWiggleLength;
                // The whole text object bobs with particle 0's wiggle, carrying the cloud with it.
                transform.parent.transform.localPosition = new Vector3(0, cloudWiggle, 0);
            }


            // Rotate to match screen
            Transform cameraTransform = Camera.main.transform;
            Transform parentTransform = transform.parent.transform;
            // Aligns the parent's forward and up with the camera's, keeping text and cloud flat to
            // the screen.
            parentTransform.LookAt(parentTransform.position + cameraTransform.rotation * Vector3.forward, cameraTransform.rotation * Vector3.up);

            // Update colors if nessesary
            Color textColorCurrent = bubbleMesh.color;
            // The TextMesh color reaches the renderer's material only on change; Renderer.material
            // here is a per-renderer instance.
            if (colorTextlast != textColorCurrent)
            {
                colorTextlast = textColorCurrent;
                textRenderer.material.SetColor("_Color", textColorCurrent);
            }
        }

        // Slower calculation wich dynamicly resizes ellipsioid bounding, based on textmesh
        // Returned vector contains scaling values on a axis health
        private Vector3 EllipsoidRadius()
        {
            float boundPrecision = bubblesKeeper.BoundPrecision;            // Preset changes

            bool radiusChangedX = false;
            bool radiusChangedY = false;

            Vector3 particlePadding = new Vector3(bubblesKeeper.EllipsePadding, bubblesKeeper.EllipsePadding, 0.2f);

            // Temporarily turn off squashing because this messes up the bounds.
            float bubbleMeshCharacterSizeLast = bubbleMesh.characterSize;
            // Measures at the original size and then restores the squash, so the squash applied
            // below does not shrink its own measurement.
            bubbleMesh.characterSize = textSizeOriginal;
            Vector3 size = textRenderer.bounds.extents;    // Ellipse source to resize

            // Assume the biggest bound by X and Z
            float spherical = Mathf.Max(size.x, size.z);
            // The x radius takes the larger of the x and z world extents.
            size.x = spherical;

            // Use wiggling and Z padding
            Vector3 newSize = size + particlePadding;
            // Extents are non-negative, so this floor only guarantees at least the padding on each
            // axis.
            Vector3 newSizeMax = Vector3.Max(Vector3.zero + particlePadding, newSize);

            // Revert textsize change
            bubbleMesh.characterSize = bubbleMeshCharacterSizeLast;

            // Scale evenly across axises, but caps at 1
            float sizeMuliplicator = Mathf.Min(bubblesKeeper.CloudScaleMin + size.x, 1);
            // Narrow text shrinks the target: with CloudScaleMin 0.3 and an x extent of 0.2 the
            // multiplier is 0.5, halving every axis.
            newSizeMax = Vector3.Max(newSizeMax * sizeMuliplicator, Vector3.zero);

            // Prevent infinite calculate instructions
            if (newSizeMax.x < radius.x - boundPrecision || newSizeMax.x >= radius.x + boundPrecision)
            {
                // A target within BoundPrecision of the radius is replaced by the last buffered
                // one, so small bound jitter does not restart the animation.
                radiusChangedX = true;
                radiusBuffer.x = newSizeMax.x;
            }
            else
            {
                newSizeMax.x = radiusBuffer.x;
            }
            if (newSizeMax.y < radius.y - boundPrecision || newSizeMax.y >= radius.y + boundPrecision)
            {
                radiusChangedY = true;
                radiusBuffer.y = newSizeMax.y;
            }
            else
            {
                newSizeMax.y = radiusBuffer.y;
            }

            // A collapsed cloud stays collapsed until its text returns.
            if ((radiusChangedX | radiusChangedY) && (radius != Vector3.zero || bubbleMesh.text.Length > 0))
            {
                // Each changed axis steps toward its target by BoundAnimationSpeed per second and
                // is clamped so it never overshoots. Radius 1, target 1.5, speed 2 and deltaTime
                // 0.1 give 1.2. z is never stepped.
                float localTime = Time.deltaTime;
                float boundSpeed = bubblesKeeper.BoundAnimationSpeed;
                Vector3 localSign = new Vector3(Mathf.Sign(newSizeMax.x - radius.x), Mathf.Sign(newSizeMax.y - radius.y), Mathf.Sign(newSizeMax.z - radius.z));
                Vector3 speedPerTick = new Vector3(localSign.x * boundSpeed * localTime, localSign.y * boundSpeed * localTime, localSign.z * boundSpeed * localTime);

                if (radiusChangedX)
                {
                    if (localSign.x > 0)
                    {
                        radius.x = (speedPerTick.x + radius.x < newSizeMax.x ? radius.x + speedPerTick.x : newSizeMax.x);
                    }
                    else
                    {
                        radius.x = (speedPerTick.x + radius.x >= newSizeMax.x ? radius.x + speedPerTick.x : newSizeMax.x);
                    }
                }

                if (radiusChangedY)
                {
                    if (localSign.y > 0)
                    {
                        radius.y = (speedPerTick.y + radius.y < newSizeMax.y ? radius.y + speedPerTick.y : newSizeMax.y);
                    }
                    else
                    {
                        radius.y = (speedPerTick.y + radius.y >= newSizeMax.y ? radius.y + speedPerTick.y : newSizeMax.y);
                    }
                }

                // While the radius is below the x target, the text shrinks by the gap clamped to
                // [0,1]. A gap of 0.3 sets characterSize to 0.7 of the original, and reaching the
                // target restores full size.
                float squash = 1 - Mathf.Clamp01(newSizeMax.x - radius.x);
                bubbleMesh.characterSize = squash * textSizeOriginal;
            }

            return radius;
        }

        /// <summary>
        /// Sums the squared normalised coordinates, which equals 1 on the ellipse surface. An axis
        /// with zero radius adds nothing, and since radius.z stays 0, only x and y count.
        /// </summary>
        private float EllipsoidRange(Vector3 pos, Vector3 ellipseRadius)
        {
            float valueX = (ellipseRadius.x != 0 ? Mathf.Pow(pos.x / ellipseRadius.x, 2) : 0);
            float valueY = (ellipseRadius.y != 0 ? Mathf.Pow(pos.y / ellipseRadius.y, 2) : 0);
            float valueZ = (ellipseRadius.z != 0 ? Mathf.Pow(pos.z / ellipseRadius.z, 2) : 0);
            float result = valueX + valueY + valueZ;

            return result;
        }

        // Triangle waving formula with slope
        private float WaveLinear(float timer, float offset)
        {
            // Period-1 triangle wave: the shifted time falls from 1 at 0 to -1 at 0.5, then rises
            // back to 1. Times 0.25 and 0.75 both give 0.
            timer = Mathf.Repeat(timer + offset, 1);
            float slope = Mathf.Sign(timer * 2 - 1) * 4;

            return slope * timer - slope * 0.5f - 1;
        }
    }
}
