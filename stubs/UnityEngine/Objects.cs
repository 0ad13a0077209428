// Stand-in for the Unity engine: objects, components, transforms and the scripts' base class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        string object_name;
        internal bool destroyed;

        public virtual string name { get { return object_name; } set { object_name = value; } }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static Object FindObjectOfType(Type type) {
            return Engine.SceneObjects().SelectMany(g => g.components).FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) {
            bool a_null = (object)a == null || a.destroyed, b_null = (object)b == null || b.destroyed;
            return a_null || b_null ? a_null && b_null : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        /// <summary>
        /// Unity's Equals also treats a destroyed object as equal to null; here Equals compares
        /// references only, so destroyed.Equals(null) is false even though destroyed == null is
        /// true.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public class Component : Object {
        internal GameObject game_object;

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public GameObject gameObject { get { return game_object; } }
        public Transform transform { get { return game_object.transform; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public string tag { get { return game_object.tag; } set { game_object.tag = value; } }

        public T GetComponent<T>() where T : Component { return game_object.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return game_object.components.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>() where T : Component {
            return game_object.SelfAndDescendants().SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class Behaviour : Component {
        bool is_enabled = true;
        /// <summary>
        /// Unity calls OnEnable or OnDisable when this changes; here it only sets the flag.
        /// </summary>
        public bool enabled { get { return is_enabled; } set { is_enabled = value; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        public void StartCoroutine(string methodName) { Engine.StartCoroutine(this, methodName); }
    }

    public sealed class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool in_scene;
        string object_tag = "Untagged";

        public GameObject(string name) {
            this.name = name;
            Attach(new Transform());
            Engine.AddToScene(this);
        }

        /// <summary>
        /// Unity throws when given a tag not defined in the project; this stub accepts any string.
        /// </summary>
        public string tag { get { return object_tag; } set { object_tag = value; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        internal IEnumerable<GameObject> SelfAndDescendants() {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.SelfAndDescendants())
                    yield return g;
        }

        internal Component Attach(Component c) {
            c.game_object = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className) {
            Type type = Engine.FindComponentType(className);
            if (type == null) {
                Debug.LogError("AddComponent: no component type " + className);
                return null;
            }
            return AddComponent(type);
        }

        // Honours RequireComponent; a component added to a live object is woken at once.
        public Component AddComponent(Type type) {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(c => require.type.IsInstanceOfType(c)))
                    AddComponent(require.type);
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (Engine.IsLive(this))
                Engine.Awake(component);
            return component;
        }

        public static GameObject Find(string name) { return Engine.SceneObjects().FirstOrDefault(g => g.name == name); }
        /// <summary>
        /// Unity throws for a tag that is not defined; here an unknown tag just finds nothing.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return Engine.SceneObjects().FirstOrDefault(g => g.tag == tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.SceneObjects().Where(g => g.tag == tag).ToArray(); }
    }

    public class Transform : Component {
        internal Transform parent_transform;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 local_position;
        internal Quaternion local_rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent {
            get { return parent_transform; }
            // Only world position and rotation are restored after reparenting; unlike Unity,
            // localScale is left as it is, so the world scale changes under a scaled parent.
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parent_transform != null) parent_transform.children.Remove(this);
                parent_transform = value;
                if (value != null) value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
        public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; } }

        public Vector3 position {
            get { return parent_transform == null ? local_position : parent_transform.TransformPoint(local_position); }
            set { local_position = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parent_transform == null ? local_rotation : parent_transform.rotation * local_rotation; }
            set { local_rotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
        }

        internal Vector3 lossyScale {
            get { return parent_transform == null ? localScale : Vector3.Scale(parent_transform.lossyScale, localScale); }
        }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale, q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(q.x / s.x, q.y / s.y, q.z / s.z);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position); }

        // Finds a descendant by a path of names such as "Barrel/ProjectileRespawn".
        public Transform Find(string path) {
            Transform current = this;
            foreach (string part in path.Split('/')) {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }
}
