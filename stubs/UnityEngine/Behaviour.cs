// Stand-in for Unity's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine;

public class Behaviour : Component
{
	[SerializeField] private bool m_Enabled = true;

	public bool enabled
	{
		get { return m_Enabled; }
		set
		{
			if (m_Enabled == value) return;
			m_Enabled = value;
			MonoBehaviour behaviour = this as MonoBehaviour;
			if ((object)behaviour != null) Lifecycle.Refresh(behaviour);
		}
	}

	public bool isActiveAndEnabled
	{
		get
		{
			MonoBehaviour behaviour = this as MonoBehaviour;
			if ((object)behaviour != null) return behaviour.onEnableCalled;
			return m_Enabled && gameObject.isLive;
		}
	}
}
