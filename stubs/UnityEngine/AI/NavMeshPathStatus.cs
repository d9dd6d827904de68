// Stand-in for Unity: UnityEngine.AI.NavMeshPathStatus, whether a path reaches its target.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }
}
