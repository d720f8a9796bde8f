// Stand-in for the Unity engine: position, rotation and scale, composed through the parents.
// Written from the callers in src/, not from Unity.
namespace UnityEngine {
    /// <summary>
    /// Where a GameObject is, relative to its parent.
    /// </summary>
    public class Transform : Component {
        private Transform parentTransform;

        /// <summary>The position relative to the parent.</summary>
        public Vector3 localPosition { get; set; }
        /// <summary>The rotation relative to the parent.</summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>The scale relative to the parent.</summary>
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// The parent, or null at the root. Setting it keeps the world position, rotation and scale.
        /// </summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                parentTransform = value;
                if (value == null) {
                    localPosition = worldPosition;
                    localRotation = worldRotation;
                    localScale = worldScale;
                } else {
                    localPosition = value.InverseTransformPoint(worldPosition);
                    localRotation = Quaternion.Inverse(value.rotation) * worldRotation;
                    localScale = Vector3.Divide(worldScale, value.lossyScale);
                }
            }
        }

        /// <summary>The world position.</summary>
        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
        }

        /// <summary>The world rotation.</summary>
        public Quaternion rotation {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        internal Vector3 lossyScale {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        /// <summary>Turns the object so its forward points at worldPosition, with its up toward worldUp.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }

        internal Vector3 TransformPoint(Vector3 point) {
            point = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parentTransform == null ? point : parentTransform.TransformPoint(point);
        }

        internal Vector3 InverseTransformPoint(Vector3 point) {
            if (parentTransform != null) {
                point = parentTransform.InverseTransformPoint(point);
            }
            return Vector3.Divide(Quaternion.Inverse(localRotation) * (point - localPosition), localScale);
        }
    }
}
