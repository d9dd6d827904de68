// Stand-in for Unity: Animator, storing its parameters by name (no animation is played).
using System.Collections.Generic;

namespace UnityEngine;

public class Animator : Behaviour
{
	private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
	private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
	private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

	public void SetFloat(string name, float value) { floats[name] = value; }
	public float GetFloat(string name) { return floats.GetValueOrDefault(name); }
	public void SetInteger(string name, int value) { ints[name] = value; }
	public int GetInteger(string name) { return ints.GetValueOrDefault(name); }
	public void SetBool(string name, bool value) { bools[name] = value; }
	public bool GetBool(string name) { return bools.GetValueOrDefault(name); }
	// A trigger is a bool that stays set until ResetTrigger (nothing consumes it here).
	public void SetTrigger(string name) { bools[name] = true; }
	public void ResetTrigger(string name) { bools[name] = false; }
}
