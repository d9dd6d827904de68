// Stand-in for Unity: Renderer, holding its enabled flag and materials (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine;

public class Renderer : Component
{
	[SerializeField] private Material[] m_Materials = new Material[0];
	// The copies this renderer made.
	private HashSet<Material> m_Instances;

	[field: SerializeField] public bool enabled { get; set; } = true;

	public Material sharedMaterial
	{
		get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
		set
		{
			if (m_Materials.Length == 0) m_Materials = new Material[1];
			m_Materials[0] = value;
		}
	}

	// A new array holding the renderer's current materials.
	public Material[] sharedMaterials
	{
		get { return (Material[])m_Materials.Clone(); }
		set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
	}

	// Reading replaces every material that is not yet this renderer's own by a copy, as Unity does.
	public Material material
	{
		get
		{
			if (m_Materials.Length == 0) return null;
			m_Materials[0] = Own(m_Materials[0]);
			return m_Materials[0];
		}
		set { sharedMaterial = value; }
	}

	public Material[] materials
	{
		get
		{
			for (int i = 0; i < m_Materials.Length; i++)
			{
				m_Materials[i] = Own(m_Materials[i]);
			}
			return (Material[])m_Materials.Clone();
		}
		set { sharedMaterials = value; }
	}

	private Material Own(Material shared)
	{
		if (shared == null) return null;
		if (m_Instances == null) m_Instances = new HashSet<Material>();
		if (m_Instances.Contains(shared)) return shared;
		Material copy = new Material(shared);
		copy.name = shared.name + " (Instance)";
		m_Instances.Add(copy);
		return copy;
	}
}
