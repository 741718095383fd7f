// Stand-in for the Unity engine (UnityEngine), not Unity's code: the built-in components the game's
// scripts use. Rigidbody moves without collisions: forces and gravity integrated each step, mass 1.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.position + parentT.rotation * localPos; }
            set { localPos = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        // Like Unity, reparenting keeps the world position and rotation.
        public Transform parent
        {
            get { return parentT; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentT != null) parentT.children.Remove(this);
                parentT = value;
                if (value != null) value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        Vector3 acceleration, angularAcceleration;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) acceleration += force;
            else velocity += force;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            // The torque goes straight into angular acceleration or velocity with no inertia
            // tensor, unlike Unity, which divides by it.
            Vector3 torque = Vector3.Cross(position - transform.position, force);
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) angularAcceleration += torque;
            else angularVelocity += torque;
        }

        internal void Simulate(float dt)
        {
            if (!isKinematic)
            {
                velocity += acceleration * dt;
                angularVelocity += angularAcceleration * dt;
                // Gravity here is fixed at 9.81 downward, unlike Unity, which uses the settable
                // Physics.gravity.
                if (useGravity) velocity.y -= 9.81f * dt;
                if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
                if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
                if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
                if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0;
                if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0;
                if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0;
                transform.position += velocity * dt;
                float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (turn > 0) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
            }
            acceleration = angularAcceleration = Vector3.zero;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Camera : Behaviour
    {
        float[] distances = new float[32];

        // Unity hands out a copy; edits count only once the array is assigned back.
        public float[] layerCullDistances { get { return (float[])distances.Clone(); } set { distances = (float[])value.Clone(); } }
    }

    public class Animation : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;

        public AnimationState this[string name]
        {
            get
            {
                // Any name gives a state, created on first use, unlike Unity, which returns null
                // for a clip the Animation does not hold.
                if (!states.TryGetValue(name, out var state)) states[name] = state = new AnimationState();
                return state;
            }
        }

        /// <summary>
        /// The fade length and play mode are ignored and the switch is instant. IsPlaying is then
        /// true only for this last name, unlike Unity, where a clip that is fading out still counts
        /// as playing.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { playing = animation; }

        public bool IsPlaying(string name) { return playing == name; }
    }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    public class ParticleEmitter : Component
    {
        public bool emit;
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum Space { World = 0, Self = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
