// Stand-in for Unity: Rigidbody, integrated by Physics.Simulate (forces, gravity, drag, a ground contact, no collisions).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        // Below these speeds a body with no force this step counts as sleeping.
        internal const float sleepThreshold = 0.01f;

        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;

        [System.NonSerialized] private Vector3 m_Velocity;
        [System.NonSerialized] private Vector3 m_AngularVelocity;
        // Forces added since the last step, per mode.
        [System.NonSerialized] private Vector3 m_Force;
        [System.NonSerialized] private Vector3 m_Acceleration;
        [System.NonSerialized] private Vector3 m_Impulse;
        [System.NonSerialized] private Vector3 m_VelocityChange;
        [System.NonSerialized] private Vector3 m_Torque;
        [System.NonSerialized] private bool m_Pushed;
        [System.NonSerialized] private bool m_PushedLastStep;
        [System.NonSerialized] private bool m_Awake;

        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
        public float drag { get { return m_Drag; } set { m_Drag = Mathf.Max(value, 0f); } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = Mathf.Max(value, 0f); } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; m_Awake = true; } }
        // Radians per second around the vector's direction.
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; m_Awake = true; } }

        public Vector3 position { get { return transform.position; } }
        public Quaternion rotation { get { return transform.rotation; } }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_Impulse += force; break;
                case ForceMode.VelocityChange: m_VelocityChange += force; break;
            }
            if (force.sqrMagnitude > 0f) m_Pushed = true;
        }

        public void AddTorque(Vector3 torque)
        {
            // Torque over a unit inertia per mass.
            if (m_IsKinematic) return;
            m_Torque += torque;
            if (torque.sqrMagnitude > 0f) m_Pushed = true;
        }

        public bool IsSleeping()
        {
            if (m_IsKinematic) return true;
            if (m_Awake || m_Pushed || m_PushedLastStep) return false;
            return m_Velocity.magnitude < sleepThreshold && m_AngularVelocity.magnitude < sleepThreshold;
        }

        public void WakeUp()
        {
            m_Awake = true;
        }

        public void Sleep()
        {
            m_Velocity = Vector3.zero;
            m_AngularVelocity = Vector3.zero;
            ClearForces();
            m_PushedLastStep = false;
            m_Awake = false;
        }

        private void ClearForces()
        {
            m_Force = m_Acceleration = m_Impulse = m_VelocityChange = m_Torque = Vector3.zero;
            m_Pushed = false;
        }

        private static bool Under(Transform child, Transform root)
        {
            for (Transform p = child; p != null; p = p.parent)
            {
                if (p == root) return true;
            }
            return false;
        }

        internal void Step(float dt, Collider[] colliders)
        {
            m_PushedLastStep = m_Pushed;
            m_Awake = false;
            if (m_IsKinematic)
            {
                ClearForces();
                return;
            }

            Vector3 v = m_Velocity;
            v += (m_Force / m_Mass + m_Acceleration) * dt + m_Impulse / m_Mass + m_VelocityChange;
            if (m_UseGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + m_Drag * dt);
            Vector3 w = m_AngularVelocity + m_Torque / m_Mass * dt;
            w *= 1f / (1f + m_AngularDrag * dt);
            ClearForces();

            Transform t = transform;
            Vector3 from = t.position;
            Vector3 to = from + v * dt;

            // Ground contact: a downward move stops on the first collider below that is neither a
            // trigger nor part of this body's own hierarchy.
            if (v.y < 0f)
            {
                float skin = Physics.groundSkin;
                Vector3 origin = new Vector3(to.x, from.y + skin, to.z);
                RaycastHit hit;
                if (Physics.Cast(colliders, origin, new Vector3(0f, -1f, 0f), out hit, from.y - to.y + 2f * skin, Physics.AllLayers,
                    c => c.isTrigger || Under(c.transform, t)))
                {
                    to.y = hit.point.y;
                    v.y = 0f;
                }
            }

            m_Velocity = v;
            m_AngularVelocity = w;
            t.position = to;
            float speed = w.magnitude;
            if (speed > 0f)
            {
                t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * t.rotation;
            }
        }
    }
}
