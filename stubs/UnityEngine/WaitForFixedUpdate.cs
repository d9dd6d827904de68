// Stand-in for Unity's WaitForFixedUpdate: a coroutine resumes after the next FixedUpdate pass.
namespace UnityEngine;

public sealed class WaitForFixedUpdate : YieldInstruction
{
}
