// Stand-in for the Unity engine: the components and assets the scripts fetch. They keep their state
// only; nothing is drawn or heard.
using System;

namespace UnityEngine {
    public class Rigidbody : Component {
        public float mass = 1;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public RigidbodyConstraints constraints;
        /// <summary>
        /// Does nothing in this stub, where Unity wakes a sleeping body.
        /// </summary>
        public void WakeUp() { }
    }

    public enum RigidbodyConstraints { None, FreezeAll = 126 }

    public class Collider : Component {
        bool is_enabled = true;
        public bool enabled { get { return is_enabled; } set { is_enabled = value; } }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class CharacterController : Component {
        public float radius = 0.5f;
        public float height = 2;
    }

    public class Renderer : Component {
        bool is_enabled = true;
        public bool enabled { get { return is_enabled; } set { is_enabled = value; } }
        public Material material = new Material();
    }

    public class TrailRenderer : Renderer { }

    public class Material : Object {
        public Color color = Color.white;
        public Shader shader = new Shader { name = "Diffuse" };
        public Vector2 mainTextureScale = new Vector2(1, 1);
    }

    public class Shader : Object {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which gives null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour { }

    public class Camera : Behaviour {
        public float fov = 60;
    }

    public class GUITexture : Behaviour { }

    public class ParticleEmitter : Component {
        public Vector3 worldVelocity;
        public bool emit = true;
        public void Simulate(float seconds) { }
    }

    public class ParticleAnimator : Component {
        public Vector3 force;
    }

    public class Joint : Component {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
    }

    public class FixedJoint : Joint { }

    public enum NetworkDisconnection { LostConnection, Disconnected }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute { }
}
