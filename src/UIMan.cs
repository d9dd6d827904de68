/*
 * Owns the client's menus, action menus, key map and on-screen messages. At most one ListMenu is
 * open at a time. OpenMenu closes the current menu and its action menus, activates the new one and
 * refills it. A menu's settings, such as the inventory's menuType or the crime menu's player, must
 * therefore be set before OpenMenu, as the Show methods do. The key map is built once in Awake
 * from the game's defaults and read by function name through Key.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The client's UI: the open menu and action menu, the HUD, game messages and the key map.
/// </summary>
public class UIMan : MonoBehaviour
{
    [SerializeField]
    private GameMan gameMan;
    public Transform UIRect;
    public HUD HUD;
    public Text messageText;
    public GameObject actionMenu;
    public ListMenu serverMenu;
    public ListMenu loginMenu;
    public ListMenu mainMenu;
    public ListMenu settingsMenu;
    public ListMenu controlsMenu;
    public ListMenu playerMenu;
    public CrimeMenu crimeMenu;
    public InventoryMenu inventoryMenu;
    public ATMMenu atmMenu;

    [NonSerialized]
    public ListMenu currentMenu;
    [NonSerialized]
    public GameObject currentActionMenu;
    /// <summary>
    /// The key bindings in use, copied from the game's default map.
    /// </summary>
    [NonSerialized]
    public KeyInput[] keyMap;

    void Awake()
    {
        // New KeyInput objects are made, so rebinding a key leaves the defaults unchanged.
        keyMap = Array.ConvertAll(gameMan.defaultMap, k => new KeyInput(k.functionName, k.key, k.editable));
    }

    public KeyCode Key(string functionName)
    {
        // Uses the first entry with that function name; the name must be present in keyMap.
        return Array.Find(keyMap, k => k.functionName == functionName).key;
    }

    public void ShowGameMessage(string message)
    {
        messageText.text = message;
        Debug.Log(message);
    }

    public void OpenMenu(ListMenu menu)
    {
        CloseCurrentMenu();
        currentMenu = menu;
        // Activated before Refill, so the rows are built on an active object.
        menu.gameObject.SetActive(true);
        menu.Refill();
    }

    public void CloseCurrentMenu()
    {
        DestroyActionMenu();
        if (currentMenu)
        {
            currentMenu.gameObject.SetActive(false);
            currentMenu = null;
        }
    }

    public void DestroyActionMenu()
    {
        // Removes both the world action menu and any action menu held by the open ListMenu.
        Destroy(currentActionMenu);
        if (currentMenu)
        {
            currentMenu.DestroyActionMenu();
        }
    }

    /// <summary>
    /// The action menu of a world entity, at the mouse.
    /// </summary>
    public void ShowActionMenu(ClActionable actionable)
    {
        DestroyActionMenu();
        // Made under UIRect in its local layout, then placed at the mouse's screen position.
        currentActionMenu = Instantiate(actionMenu, UIRect, false);
        Vector3 mouse = Input.mousePosition;
        currentActionMenu.GetComponent<ButtonActionMenu>().InitializeButtonActionMenu(gameMan, actionable, new Vector2(mouse.x, mouse.y));
    }

    public void ShowInventory(MenuType menuType)
    {
        inventoryMenu.menuType = menuType;
        OpenMenu(inventoryMenu);
    }

    public void ShowCrimes(ShPlayer player)
    {
        crimeMenu.player = player;
        OpenMenu(crimeMenu);
    }

    public void ShowPlayers()
    {
        OpenMenu(playerMenu);
        // OpenMenu has already called Refill; its rows are cleared here and rebuilt from every
        // player in the client's entity list.
        playerMenu.Clear(playerMenu.content);
        foreach (ShEntity entity in gameMan.clNetMan.entities)
        {
            if (entity is ShPlayer)
            {
                playerMenu.AddRow(new PlayerInfo(gameMan, playerMenu.content, (ShPlayer)entity));
            }
        }
    }
}
