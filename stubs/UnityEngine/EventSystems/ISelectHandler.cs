// Stand-in for Unity: UnityEngine.EventSystems.ISelectHandler, called when a UI element becomes selected.
namespace UnityEngine.EventSystems;

public interface ISelectHandler
{
	void OnSelect(BaseEventData eventData);
}
