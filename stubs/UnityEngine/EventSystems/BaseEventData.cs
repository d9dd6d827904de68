// Stand-in for Unity: UnityEngine.EventSystems.BaseEventData, the data passed to UI event handlers (empty here).
namespace UnityEngine.EventSystems;

public class BaseEventData
{
}
