// Stand-in for Unity: CharacterJoint, a ragdoll joint; the stand-in's physics does not simulate joints.
namespace UnityEngine;

public class CharacterJoint : Component
{
}
