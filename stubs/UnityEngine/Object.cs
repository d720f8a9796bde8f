// Stand-in for the Unity engine: the base of every engine object, its components and the
// attributes that scripts put on their fields. Written from the callers in src/, not from Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Marks a private field as one that a scene's saved values set (see Host.SetField).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    /// <summary>
    /// An inspector hint; the stand-in has no inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute {
        /// <summary>Creates the hint.</summary>
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>
    /// An inspector range; the stand-in has no inspector and does not clamp.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute {
        /// <summary>Creates the range.</summary>
        public RangeAttribute(float min, float max) { }
    }

    /// <summary>
    /// An engine object. A destroyed object compares equal to null and converts to false.
    /// </summary>
    public class Object {
        internal bool destroyed;
        private string objectName = "";

        /// <summary>The object's name.</summary>
        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>False when the object is null or destroyed.</summary>
        public static implicit operator bool(Object obj) {
            return !IsNull(obj);
        }

        /// <summary>Equal when both are the same object, or both are null or destroyed.</summary>
        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        /// <summary>Same as ==.</summary>
        public override bool Equals(object other) {
            return other is Object obj && this == obj;
        }

        /// <summary>The reference's hash.</summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Destroys the object at the end of the current frame; a GameObject takes its components
        /// and children with it, and each MonoBehaviour gets its OnDestroy.
        /// </summary>
        public static void Destroy(Object obj) {
            Host.QueueDestroy(obj);
        }

        private static bool IsNull(Object obj) {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object {
        internal GameObject owner;

        /// <summary>The GameObject this component is on.</summary>
        public GameObject gameObject { get { return owner; } }
        /// <summary>The Transform of the GameObject.</summary>
        public Transform transform { get { return owner.transform; } }
        /// <summary>The GameObject's name.</summary>
        public override string name { get { return owner.name; } set { owner.name = value; } }

        /// <summary>The first component of type T on the same GameObject, or null.</summary>
        public T GetComponent<T>() where T : Component {
            return owner.GetComponent<T>();
        }
    }

    /// <summary>
    /// The base of scripts. The host calls their private Start, Update and OnDestroy.
    /// </summary>
    public class MonoBehaviour : Component {
        internal bool started;
    }

    /// <summary>
    /// An object in the scene: a Transform and the components added to it.
    /// </summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;

        /// <summary>Creates an active, named GameObject at the scene's root.</summary>
        public GameObject(string name) {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Host.objects.Add(this);
        }

        /// <summary>The object's Transform.</summary>
        public Transform transform { get; }
        /// <summary>The tag; Camera.main looks for "MainCamera".</summary>
        public string tag { get; set; } = "Untagged";

        internal bool activeInHierarchy {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Adds a component; a TextMesh arrives with its MeshRenderer.</summary>
        public T AddComponent<T>() where T : Component, new() {
            if (typeof(T) == typeof(TextMesh) && GetComponent<MeshRenderer>() == null) {
                AddComponent<MeshRenderer>();
            }
            T component = new T();
            Attach(component);
            return component;
        }

        /// <summary>The first component of type T, or null.</summary>
        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T found) {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Activates or deactivates the object; children follow in the hierarchy.</summary>
        public void SetActive(bool value) {
            activeSelf = value;
        }

        private void Attach(Component component) {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) {
                Host.behaviours.Add(behaviour);
            }
        }
    }
}
