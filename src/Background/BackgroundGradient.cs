/*
 * Builds a flat quad mesh as a child of its parent camera and drives a gradient material on it.
 * Each Update retries initialisation until the parent camera and the selected material are found.
 * After that, each frame it re-applies distance and size only when those inspector values changed,
 * sets the horizon placement from a height relative to the camera, fades alpha in, and blends
 * colours and contrast toward the selected preset. All shader values are written to the renderer's
 * own material instance.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Effects.Background
{
	public class BackgroundGradient : MonoBehaviour
	{
		internal enum BackgroundEnum
		{
			Babyblue,
			Green,
			Purple,
			Red,
			Blue,
			Orange,
			Teal,
			Dark
		}

		[SerializeField]
		[Tooltip("How far from the camera the background is.")]
		[Range(0.5f, 100f)]
		private float quadDistance = 80f;

		[SerializeField]
		[Tooltip("How wide the quad making up the backgound is.")]
		[Range(0f, 1000f)]
		private float quadSizeX = 1000f;

		[SerializeField]
		[Tooltip("How high the quad making up the backgound is.")]
		[Range(0f, 500f)]
		private float quadSizeY = 93f;

		[SerializeField]
		[Tooltip("The material selector.")]
		private BackgroundEnum backgroundEnum;

		[SerializeField]
		[Tooltip("The material used to represent the horizon.")]
		private Material[] backgroundMaterials;

		[SerializeField]
		[Tooltip("Placement of the horizon in height, whenever there is no object as reference.")]
		[Range(-50f, 50f)]
		private float heightValue = 1f;

		[SerializeField]
		[Tooltip("Object height overrides heightValue.")]
		private GameObject heightObject;

		[SerializeField]
		[Tooltip("Time (seconds) the background fades in from creation.")]
		[Range(0f, 5f)]
		private float fadeInTimer = 0f;

		[SerializeField]
		[Tooltip("Time (seconds) the background transition between material selections.")]
		[Range(0f, 5f)]
		private float transitionTimer = 1f;

		private Camera cameraTrueMain;
		private Renderer quadRenderer;
		private Mesh quadMesh;

		/// <summary>
		/// The four corners in order bottom-left, top-left, top-right, bottom-right, with z left at
		/// 0 so the quad lies in the local XY plane; they stay all zero until BackgroundSize first
		/// runs.
		/// </summary>
		private Vector3[] quadTriangles = new Vector3[4];
		private string error = "";

		private float gradientTimerStart;
		private float gradientTransition = 1f;

		/// <summary>
		/// The -1 values lie outside the inspector ranges, so the first functional Update always
		/// applies distance and size.
		/// </summary>
		private float quadDistanceLast = -1f;
		private float quadSizeXLast = -1f;
		private float quadSizeYLast = -1f;

		private float horizon;
		private float horizonLast;
		private float heightCurrent;

		private Color colorTopLast = Color.black;
		private Color colorBottomLast = Color.black;
		private Color colorTopTarget = Color.black;
		private Color colorBottomTarget = Color.black;

		private int backgroundLast;
		private bool isFunctional;

		private float contrastLast;
		private float contrastTarget;

		internal BackgroundEnum Background { set { backgroundEnum = value; } }
		public GameObject HeightObject { set { heightObject = value; } }
		public float HeightValue { set { heightValue = value; } }

		/// <summary>
		/// Size must run before the horizon step, because the horizon divides by heightCurrent,
		/// which BackgroundSize sets.
		/// </summary>
		private void Update()
		{
			if(!isFunctional)
			{
				BackgroundInit();
			}

			if(isFunctional)
			{
				BackgroundDistance();
				BackgroundSize();

				BackgroundHorizon();
				BackgroundAlpha();
				BackgroundTransition();
			}
		}

		private void BackgroundTransition()
		{
			// The enum value indexes backgroundMaterials directly, so the array must have an entry
			// for every selection in use.
			int id = (int)backgroundEnum;

			if(backgroundLast != id)
			{
				backgroundLast = id;

				gradientTransition = 0f;

				// The colours are read from the instance as shown now, so a selection changed
				// mid-blend starts from the partly blended colours rather than jumping.
				Material m = quadRenderer.material;
				colorTopLast = m.GetColor("_ColorTop");
				colorBottomLast = m.GetColor("_ColorBottom");
				contrastLast = m.GetFloat("_Contrast");

				// A missing preset leaves the colours currently shown as the target.
				Material property = m;

				if(!backgroundMaterials[id])
				{
					Debug.LogErrorFormat("Material on enum {0} is missing from resource bundle.\n", backgroundEnum);
				}
				else
				{
					property = backgroundMaterials[id];
				}

				colorTopTarget = property.GetColor("_ColorTop");
				colorBottomTarget = property.GetColor("_ColorBottom");
				contrastTarget = property.GetFloat("_Contrast");
			}

			if(gradientTransition < 1f)
			{
				// A zero timer adds 2, which pushes past 1 and snaps to the target at once; with a
				// 1 s timer and 0.02 s frames the blend takes 50 frames.
				gradientTransition += transitionTimer == 0f ? 2f : Time.deltaTime / transitionTimer;

				if(gradientTransition > 1f)
				{
					Material m = quadRenderer.material;
					m.SetColor("_ColorTop", colorTopTarget);
					m.SetColor("_ColorBottom", colorBottomTarget);
					m.SetFloat("_Contrast", contrastTarget);
					gradientTransition = 1f;
				}
				else
				{
					Material m = quadRenderer.material;
					float transitionInvert = 1f - gradientTransition;

					// Linear blend: at 0.25, top colour = 0.25 × target + 0.75 × previous.
					m.SetColor("_ColorTop", colorTopTarget * gradientTransition + colorTopLast * transitionInvert);
					m.SetColor("_ColorBottom", colorBottomTarget * gradientTransition + colorBottomLast * transitionInvert);
					m.SetFloat("_Contrast", contrastTarget * gradientTransition + contrastLast * transitionInvert);
				}
			}
		}

		private void BackgroundAlpha()
		{
			if(fadeInTimer > 0f)
			{
				fadeInTimer -= Time.deltaTime;

				if(fadeInTimer < 0f)
				{
					fadeInTimer = 0f;
				}

				// The serialized timer is consumed as it counts down; for example, a start of 2 s
				// with 1.5 s left gives alpha 0.25.
				quadRenderer.material.SetFloat("_Alpha", 1f - (fadeInTimer / gradientTimerStart));
			}
		}

		private void BackgroundHorizon()
		{
			if(!heightObject)
			{
				// The horizon is measured in quad heights relative to the camera: a height of 1, a
				// camera y of 11 and a quad height of 93 give (1 − 11) / 93 ≈ −0.108.
				horizon = (heightValue - cameraTrueMain.transform.position.y) / heightCurrent;
			}
			else
			{
				float value = heightObject.transform.position.y;
				horizon = (value - cameraTrueMain.transform.position.y) / heightCurrent;
			}

			if(horizonLast != horizon)
			{
				horizonLast = horizon;
				quadRenderer.material.SetFloat("_Placement", horizon);
			}
		}

		private void BackgroundSize()
		{
			if(quadSizeXLast != quadSizeX || quadSizeYLast != quadSizeY)
			{
				quadSizeXLast = quadSizeX;
				quadSizeYLast = quadSizeY;

				quadTriangles[0].x = -0.5f * quadSizeX;
				quadTriangles[0].y = -0.5f * quadSizeY;

				quadTriangles[1].x = -0.5f * quadSizeX;
				quadTriangles[1].y = 0.5f * quadSizeY;

				quadTriangles[2].x = 0.5f * quadSizeX;
				quadTriangles[2].y = 0.5f * quadSizeY;

				quadTriangles[3].x = 0.5f * quadSizeX;
				quadTriangles[3].y = -0.5f * quadSizeY;
				quadMesh.vertices = quadTriangles;
				quadMesh.RecalculateBounds();


				// Renderer bounds are a world-space box, so the world rotation is cleared before
				// reading them to get the unrotated quad height; the local rotation is then reset
				// so the quad faces along the camera again.
				transform.rotation = Quaternion.identity;
				heightCurrent = quadRenderer.bounds.size.y;
				transform.localRotation = Quaternion.identity;
			}
		}

		private void BackgroundDistance()
		{
			if(quadDistanceLast != quadDistance)
			{
				quadDistanceLast = quadDistance;
				// Because the parent is the camera, this places the quad straight ahead along the
				// camera's forward axis.
				transform.localPosition = new Vector3(0, 0, quadDistance);
			}
		}

		private void BackgroundInit()
		{
			// Each attempt starts without the previous attempt's errors.
			error = "";
			// This needs a parent transform, and the Camera must be on that parent.
			cameraTrueMain = transform.parent.gameObject.GetComponent<Camera>();
			if(!cameraTrueMain)
			{
				error = string.Format("BackgroundGradient: This resource should be loaded on the main camera.\n");
			}

			// Messages are appended so that both problems are logged together in one error.
			if(!backgroundMaterials[(int)backgroundEnum])
			{
				error = string.Format("{0}BackgroundGradient: Could not get material from bundle.\n", error);
			}

			if(error.Length > 0)
			{
				Debug.LogError(error);
			}
			else
			{
				transform.localScale = Vector3.one;
				transform.localRotation = Quaternion.identity;
				gameObject.name = "__Gradient";

				// The winding is clockwise as seen from the camera looking down +z, so the front
				// faces point at the camera.
				int[] triangles =
				{
					3, 1, 2,
					3, 0, 1,
				};

				Vector2[] uv =
				{
					new Vector2(0, 0),
					new Vector2(0, 1),
					new Vector2(1, 1),
					new Vector2(1, 0),
				};

				quadMesh = new Mesh();
				quadMesh.name = "quad";
				// The vertices are still all zero here; BackgroundSize fills them in during the
				// same Update because the size sentinels differ.
				quadMesh.vertices = quadTriangles;
				quadMesh.triangles = triangles;
				quadMesh.uv = uv;

				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				// Marked dynamic because the vertices are rewritten whenever the size changes.
				quadMesh.MarkDynamic();
				quadMesh.RecalculateNormals();
				quadMesh.RecalculateBounds();
				meshFilter.mesh = quadMesh;

				quadRenderer = gameObject.AddComponent<MeshRenderer>();
				quadRenderer.material = backgroundMaterials[(int)backgroundEnum];
				RendererSafe(quadRenderer);

				// This is kept as the divisor for the fade; with no fade, alpha is set to full
				// here and BackgroundAlpha never divides.
				gradientTimerStart = fadeInTimer;
				if(fadeInTimer <= 0f)
				{
					quadRenderer.material.SetFloat("_Alpha", 1f);
				}

				// This stops the first BackgroundTransition from starting a blend toward the
				// material that was just assigned.
				backgroundLast = (int)backgroundEnum;
				isFunctional = true;
			}
		}

		private void RendererSafe(Renderer renderer)
		{
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
			renderer.receiveShadows = false;
			renderer.lightProbeUsage = LightProbeUsage.Off;
		}

		private void OnDestroy()
		{
			// The mesh and the renderer's material copy are created in code, so they are destroyed
			// here; destroying the GameObject alone does not free them.
			Destroy(quadMesh);
			if(quadRenderer)
			{
				// Reading .material here returns the per-renderer copy that the earlier writes
				// created, and that copy is destroyed.
				Destroy(quadRenderer.material);
			}
		}
	}
}
