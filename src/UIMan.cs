using UnityEngine;
using System;

/// <summary>
/// The client's UI: the open menu, the HUD and game messages.
/// </summary>
public class UIMan : MonoBehaviour
{
    public Transform UIRect;
    public HUD HUD;

    [NonSerialized]
    public ListMenu currentMenu;

    public void ShowGameMessage(string message)
    {
        Debug.Log(message);
    }

    public void CloseCurrentMenu()
    {
        if (currentMenu)
        {
            Destroy(currentMenu.gameObject);
            currentMenu = null;
        }
    }

    public void DestroyActionMenu()
    {
        if (currentMenu)
        {
            currentMenu.DestroyActionMenu();
        }
    }
}
