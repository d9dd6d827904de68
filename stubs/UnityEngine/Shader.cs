// Stand-in for Unity: Shader, a named shader; Find answers every name, the same Shader for the same name.
using System.Collections.Generic;

namespace UnityEngine;

public class Shader : Object
{
	private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

	public static Shader Find(string name)
	{
		lock (shaders)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				shaders.Add(name, shader);
			}
			return shader;
		}
	}
}
