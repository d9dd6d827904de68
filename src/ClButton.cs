/*
 * Base for list-menu row buttons. Initialize stores the row's ButtonInfo and the current menu as a
 * ListMenu, and ShowActionMenu and OnSelect rely on both, so Initialize must run first.
 * ShowActionMenu spawns the action menu prefab under the UI rect at the mouse position, for
 * whatever GetTargetActionable returns.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class ClButton : ClActionable, ISelectHandler
{
    public Button button;
    public Transform buttonTransform;
    public GameObject actionMenu;

    [System.NonSerialized]
    protected ListMenu currentMenu;
    [System.NonSerialized]
    protected ButtonInfo buttonInfo;

    public virtual void Initialize(ButtonInfo buttonInfo)
    {
        this.buttonInfo = buttonInfo;
        // The as-cast gives null when the active menu is not a ListMenu.
        currentMenu = buttonInfo.gameMan.UI.currentMenu as ListMenu;
    }

    /// <summary>
    /// Subclasses override this to give the action menu an actionable other than the button itself.
    /// </summary>
    protected virtual ClActionable GetTargetActionable()
    {
        return this;
    }

    public void ShowActionMenu()
    {
        Vector3 mousePosition = Input.mousePosition;
        currentMenu.currentActionMenu = Instantiate(actionMenu, buttonInfo.gameMan.UI.UIRect, false);
        currentMenu.currentActionMenu.GetComponent<ButtonActionMenu>().InitializeButtonActionMenu(buttonInfo.gameMan, GetTargetActionable(), new Vector2(mousePosition.x, mousePosition.y));     
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
        // Selecting any row closes the action menu that is currently open.
        currentMenu.DestroyActionMenu();
    }
}
