using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The client's part of the scene: the cameras, the UI with its HUD, menus, row and action-menu
/// prefabs, the default key map, and the actions the entity prefabs offer.
/// </summary>
public static partial class Scene
{
    static readonly Action[] playerActions = Actions("TrueTest RobAction", "ShopTest ShopAction", "TrueTest TradeAction");
    static readonly Action[] itemActions = Actions("EntityTest CollectAction", "BindKeyTest BindKey1Action",
        "BindKeyTest BindKey2Action", "BindKeyTest BindKey3Action", "BindKeyTest BindKey4Action",
        "UnBindKeyTest UnBindKeyAction", "RemoveTest RemoveOneAction", "RemoveTest RemoveAllAction",
        "RemoveTest RemoveXAction", "TakeTest TakeOneAction", "TakeTest TakeAllAction", "TakeTest TakeXAction",
        "SellTest RemoveOneAction", "SellTest RemoveXAction", "BuyTest TakeOneAction", "BuyTest TakeXAction",
        "GetItemValueTest GetItemValueAction", "ConsumeTest ConsumeAction");

    static partial void AddClient(GameObject root, GameMan gameMan)
    {
        if (gameMan.isServer)
        {
            return;
        }
        gameMan.briefcases[0].GetComponent<ClEntity>().actions = Actions("ViewTest ViewAction", "TrueTest CollectAction");
        string[] functions = { "Forward", "Backward", "Left", "Right", "Sprint", "Jump", "Crouch", "Fire", "Zoom", "Use", "Item1", "Item2", "Item3", "Item4", "Hands", "Menu", "Reload" };
        KeyCode[] keys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.LeftShift, KeyCode.Space, KeyCode.C, KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.E, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha0, KeyCode.Escape, KeyCode.R };
        gameMan.defaultMap = new KeyInput[keys.Length];
        for (int i = 0; i < keys.Length; i++)
        {
            gameMan.defaultMap[i] = new KeyInput(functions[i], keys[i], keys[i] != KeyCode.Escape);
        }
        ClNetMan netMan = gameMan.clNetMan;
        netMan.world = root.GetComponentInChildren<World>(true);

        GameObject cameraObject = Child(root, "Main Camera");
        MainCamera mainCamera = gameMan.mainCamera = cameraObject.AddComponent<MainCamera>();
        Set(mainCamera, "gameMan", gameMan);
        mainCamera.worldCameraT = cameraObject.transform;
        mainCamera.worldCamera = cameraObject.AddComponent<Camera>();
        mainCamera.firstPersonT = Child(cameraObject, "First Person").transform;
        mainCamera.firstPersonCamera = mainCamera.firstPersonT.gameObject.AddComponent<Camera>();
        mainCamera.effects = new Behaviour[] { cameraObject.AddComponent<Behaviour>(), cameraObject.AddComponent<Behaviour>() };
        mainCamera.ClearEffects();

        GameObject canvas = Child(root, "UI");
        UIMan ui = gameMan.UI = canvas.AddComponent<UIMan>();
        Set(ui, "gameMan", gameMan);
        ui.UIRect = canvas.transform;
        GameObject hud = Child(canvas, "HUD");
        ui.HUD = hud.AddComponent<HUD>();
        Set(ui.HUD, "gameMan", gameMan);
        ui.HUD.statLabels = Array.ConvertAll(new[] { "Fun", "Hygiene", "Health", "Addiction" }, name => Label(hud, name, ""));
        ui.HUD.healthLabel = Label(hud, "HP", "");
        ui.HUD.wantedLabel = Label(hud, "Wanted", "");
        ui.messageText = Label(canvas, "Message", "");
        GameObject button = Engine.CreatePrefab("Button");
        button.AddComponent<Text>();
        button.AddComponent<Button>();
        ui.actionMenu = Engine.CreatePrefab("Action Menu");
        ui.actionMenu.AddComponent<ButtonActionMenu>().buttonPrefab = button;

        ui.serverMenu = Menu<ListMenu>(gameMan, "Servers", Row<ClServerButton>(ui, Actions("TrueTest JoinServerAction"), "serverNameLabel", "playersLabel", "maxLabel", "pingLabel"));
        ui.loginMenu = Menu<ListMenu>(gameMan, "Login", null);
        InputField username = Field(ui.loginMenu.gameObject, "Username");
        InputField password = Field(ui.loginMenu.gameObject, "Password");
        Click(ui.loginMenu.gameObject, "Register", () => netMan.Register(username.text, password.text));
        Click(ui.loginMenu.gameObject, "Login", () => netMan.Login(username.text, password.text));
        ui.mainMenu = Menu<ListMenu>(gameMan, "Menu", null);
        ui.settingsMenu = Menu<SettingsMenu>(gameMan, "Settings", Row<ClResolutionButton>(ui, Actions("TrueTest SetResolutionAction"), "widthLabel", "heightLabel", "fullscreenLabel"));
        ControlsMenu controls = Menu<ControlsMenu>(gameMan, "Controls", Row<ClControlButton>(ui, Actions("TrueTest RemapAction", "TrueTest SetDefaultAction"), "functionLabel", "keyLabel"));
        ui.controlsMenu = controls;
        controls.remapPanel = Label(controls.gameObject, "Remap", "Press a key").gameObject;
        controls.remapPanel.SetActive(false);
        ui.playerMenu = Menu<ListMenu>(gameMan, "Players", Row<ClPlayerButton>(ui, Actions("AdminTest KickPlayerAction", "AdminTest BanPlayerAction"), "IDLabel", "nameLabel"));
        ui.crimeMenu = Menu<CrimeMenu>(gameMan, "Crimes", Row<ClCrimeButton>(ui, Actions("TrueTest ViewDetailsAction"), "crimeLabel", "expirationLabel", "fineLabel", "jailtimeLabel"));
        InventoryMenu inventory = ui.inventoryMenu = Menu<InventoryMenu>(gameMan, "Inventory", Row<ClItemButton>(ui, new Action[0], "nameLabel", "weightLabel", "valueLabel", "countLabel"));
        inventory.content.gameObject.AddComponent<Text>().text = "Mine:";
        inventory.otherContent = Label(inventory.gameObject, "Other", "Other:").transform;
        inventory.tradeContent = Label(inventory.gameObject, "Trade", "Trade:").transform;
        inventory.tradeButtons = Child(inventory.gameObject, "Trade Buttons");
        Click(inventory.tradeButtons, "Finalize", inventory.FinalizeTrade);
        Click(inventory.tradeButtons, "Confirm", inventory.ConfirmTrade);
        inventory.amountPanel = Child(inventory.gameObject, "Amount Panel");
        inventory.amountField = Field(inventory.amountPanel, "Amount");
        inventory.amountButton = Click(inventory.amountPanel, "OK", null);
        inventory.amountPanel.SetActive(false);
        ATMMenu atm = ui.atmMenu = Menu<ATMMenu>(gameMan, "ATM", null);
        atm.balanceLabel = Label(atm.gameObject, "Balance", "");
        atm.amountField = Field(atm.gameObject, "Amount");
        Click(atm.gameObject, "Deposit", atm.Deposit);
        Click(atm.gameObject, "Withdraw", atm.Withdraw);

        GameObject main = ui.mainMenu.gameObject;
        Click(main, "Settings", () => ui.OpenMenu(ui.settingsMenu));
        Click(main, "Controls", () => ui.OpenMenu(ui.controlsMenu));
        Click(main, "Players", ui.ShowPlayers);
        Click(main, "Crimes", () => ui.ShowCrimes(netMan.myPlayer));
        Click(main, "Inventory", () => ui.ShowInventory(MenuType.Equipment));
    }

    /// <summary>
    /// Actions from "TestName ActionName" pairs.
    /// </summary>
    static Action[] Actions(params string[] pairs)
    {
        return Array.ConvertAll(pairs, pair => new Action(pair.Split(' ')[0], pair.Split(' ')[1]));
    }

    static Text Label(GameObject parent, string name, string text)
    {
        Text label = Child(parent, name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static InputField Field(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<InputField>();
    }

    static Button Click(GameObject parent, string label, UnityAction onClick)
    {
        Button button = Label(parent, label, label).gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// A closed menu under the UI, titled, with a content Transform for its rows.
    /// </summary>
    static T Menu<T>(GameMan gameMan, string title, GameObject rowPrefab) where T : ListMenu
    {
        GameObject go = Child(gameMan.UI.UIRect.gameObject, title);
        go.SetActive(false);
        Label(go, "Title", title);
        T menu = go.AddComponent<T>();
        Set(menu, "gameMan", gameMan);
        menu.content = Child(go, "Content").transform;
        menu.rowPrefab = rowPrefab;
        return menu;
    }

    /// <summary>
    /// A row prefab: the ClButton, its button, its labels by field name and its action menu.
    /// </summary>
    static GameObject Row<T>(UIMan ui, Action[] actions, params string[] labels) where T : ClButton
    {
        GameObject go = Engine.CreatePrefab(typeof(T).Name);
        T row = go.AddComponent<T>();
        row.button = go.AddComponent<Button>();
        row.buttonTransform = go.transform;
        row.actionMenu = ui.actionMenu;
        row.actions = actions;
        foreach (string label in labels)
        {
            Set(row, label, Label(go, label, ""));
        }
        return go;
    }
}
