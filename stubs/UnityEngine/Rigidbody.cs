// Stand-in for Unity: Rigidbody, integrated by Physics.Simulate (forces, gravity, drag, a ground contact, no collisions).
namespace UnityEngine;

public class Rigidbody : Component
{
	// Below these speeds a body with no force this step counts as sleeping.
	internal const float sleepThreshold = 0.01f;

	[System.NonSerialized] private Vector3 m_Velocity;
	[System.NonSerialized] private Vector3 m_AngularVelocity;
	// Forces added since the last step, per mode.
	[System.NonSerialized] private Vector3 m_Force;
	[System.NonSerialized] private Vector3 m_Acceleration;
	[System.NonSerialized] private Vector3 m_Impulse;
	[System.NonSerialized] private Vector3 m_VelocityChange;
	[System.NonSerialized] private Vector3 m_Torque;
	// A woken or pushed body stays awake this many more seconds before it may sleep.
	[System.NonSerialized] private float m_AwakeTime;

	[field: SerializeField] public float mass { get; set; } = 1f;
	[field: SerializeField] public float drag { get; set; }
	[field: SerializeField] public float angularDrag { get; set; } = 0.05f;
	[field: SerializeField] public bool useGravity { get; set; } = true;
	[field: SerializeField] public bool isKinematic { get; set; }

	public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; WakeUp(); } }
	// Radians per second around the vector's direction.
	public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; WakeUp(); } }

	public Vector3 position { get { return transform.position; } }
	public Quaternion rotation { get { return transform.rotation; } }

	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
	{
		if (isKinematic) return;
		switch (mode)
		{
			case ForceMode.Force: m_Force += force; break;
			case ForceMode.Acceleration: m_Acceleration += force; break;
			case ForceMode.Impulse: m_Impulse += force; break;
			case ForceMode.VelocityChange: m_VelocityChange += force; break;
		}
		if (force.sqrMagnitude > 0f) WakeUp();
	}

	public void AddTorque(Vector3 torque)
	{
		// Torque over a unit inertia per mass.
		if (isKinematic) return;
		m_Torque += torque;
		if (torque.sqrMagnitude > 0f) WakeUp();
	}

	public bool IsSleeping()
	{
		if (isKinematic) return true;
		if (m_AwakeTime > 0f) return false;
		return m_Velocity.magnitude < sleepThreshold && m_AngularVelocity.magnitude < sleepThreshold;
	}

	public void WakeUp()
	{
		m_AwakeTime = 0.5f;
	}

	public void Sleep()
	{
		m_Velocity = Vector3.zero;
		m_AngularVelocity = Vector3.zero;
		ClearForces();
		m_AwakeTime = 0f;
	}

	private void ClearForces()
	{
		m_Force = m_Acceleration = m_Impulse = m_VelocityChange = m_Torque = Vector3.zero;
	}

	internal void Step(float dt, Collider[] colliders)
	{
		m_AwakeTime -= dt;
		if (isKinematic)
		{
			ClearForces();
			return;
		}

		Vector3 v = m_Velocity;
		v += (m_Force / mass + m_Acceleration) * dt + m_Impulse / mass + m_VelocityChange;
		if (useGravity) v += Physics.gravity * dt;
		v *= 1f / (1f + drag * dt);
		Vector3 w = m_AngularVelocity + m_Torque / mass * dt;
		w *= 1f / (1f + angularDrag * dt);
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
				c => c.isTrigger || c.transform.IsChildOf(t)))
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
