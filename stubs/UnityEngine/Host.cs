// Stand-in for the Unity engine: the host's part that Unity's player loop and scene loading do.
// This is the stand-in's own API, not Unity's: play a frame, clear the scene, set a saved field.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Plays the scene: every GameObject created, and every MonoBehaviour in creation order.
    /// </summary>
    public static class Host {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();

        /// <summary>
        /// Plays one frame of deltaTime seconds: Start once for each MonoBehaviour active in its
        /// hierarchy that has not started, then Update for each started one, in creation order;
        /// then the Destroy calls made during the frame are carried out.
        /// </summary>
        public static void Frame(float deltaTime) {
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (IsPlaying(behaviour) && !behaviour.started) {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (IsPlaying(behaviour) && behaviour.started) {
                    Call(behaviour, "Update");
                }
            }
            CarryOutDestroys();
        }

        /// <summary>
        /// Unloads the scene: every GameObject is destroyed, with OnDestroy, and the shader globals
        /// and frame time are reset.
        /// </summary>
        public static void Clear() {
            foreach (GameObject gameObject in objects.ToArray()) {
                DestroyNow(gameObject);
            }
            CarryOutDestroys();
            Shader.globalFloats.Clear();
            Time.deltaTime = 0;
            Time.unscaledDeltaTime = 0;
        }

        /// <summary>
        /// Sets a component's [SerializeField] field, as a scene's saved values do; an enum field
        /// also takes the member's name.
        /// </summary>
        public static void SetField(Component target, string field, object value) {
            FieldInfo info = null;
            for (Type type = target.GetType(); info == null && type != null; type = type.BaseType) {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            }
            if (info == null || !info.IsDefined(typeof(SerializeField))) {
                throw new ArgumentException(string.Format("{0} has no [SerializeField] field {1}.", target.GetType().Name, field));
            }
            if (info.FieldType.IsEnum && value is string member) {
                value = Enum.Parse(info.FieldType, member);
            }
            info.SetValue(target, value);
        }

        /// <summary>The first child of parent's object with that name, or null.</summary>
        internal static GameObject Child(Component parent, string name) {
            return objects.Find(gameObject => gameObject.transform.parent == parent.transform && gameObject.name == name);
        }

        internal static void QueueDestroy(Object obj) {
            if (obj) {
                destroyQueue.Add(obj);
            }
        }

        private static void CarryOutDestroys() {
            while (destroyQueue.Count > 0) {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in queued) {
                    DestroyNow(obj);
                }
            }
        }

        private static bool IsPlaying(MonoBehaviour behaviour) {
            return behaviour && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Calls a script's message; as in the engine, an exception is logged and the frame goes on.
        /// </summary>
        private static void Call(MonoBehaviour behaviour, string method) {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            try {
                info?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            } catch (Exception exception) {
                Debug.LogError(exception);
            }
        }

        private static void DestroyNow(Object obj) {
            if (!obj) {
                return;
            }
            if (obj is GameObject gameObject) {
                foreach (GameObject child in objects.FindAll(other => other.transform.parent == gameObject.transform)) {
                    DestroyNow(child);
                }
                foreach (Component component in gameObject.components.ToArray()) {
                    DestroyNow(component);
                }
                objects.Remove(gameObject);
            } else if (obj is Component component) {
                if (component is MonoBehaviour behaviour) {
                    Call(behaviour, "OnDestroy");
                    behaviours.Remove(behaviour);
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }
}
