using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs the game: -server for a dedicated server, no flag for a client (see HostSettings), which
/// reads typed lines (see TypedInput).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        GameMan gameMan = Scene.Build(HostSettings.FromArguments(args));
        if (gameMan.isClient)
        {
            gameMan.gameObject.AddComponent<TypedInput>().gameMan = gameMan;
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    TypedInput.lines.Enqueue(line);
                }
            }) { IsBackground = true }.Start();
        }
        Engine.Run();
    }
}

/// <summary>
/// The display and input of a client run with no window, one typed line a frame: press, hold or
/// release a key binding or key; mouse X Y; click a button by a label; type FIELD TEXT; show the
/// visible UI texts, the camera and the players.
/// </summary>
public class TypedInput : MonoBehaviour
{
    public static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    public GameMan gameMan;

    void Update()
    {
        string line;
        if (lines.TryDequeue(out line))
        {
            Do(line);
        }
    }

    public void Do(string line)
    {
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "press": Input.Press(Key(rest), true); break;
            case "hold": Input.Press(Key(rest)); break;
            case "release": Input.Release(Key(rest)); break;
            case "mouse": string[] xy = rest.Split(' '); Input.SetMousePosition(new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0f)); break;
            case "click": Click(rest); break;
            case "type": string[] field = rest.Split(' ', 2); Array.Find(FindObjectsOfType<InputField>(), f => f.name == field[0]).text = field[1]; break;
            case "show": Show(gameMan.UI.UIRect, ""); break;
        }
    }

    KeyCode Key(string name)
    {
        KeyInput binding = Array.Find(gameMan.UI.keyMap, k => k.functionName == name);
        return binding != null ? binding.key : Enum.Parse<KeyCode>(name, true);
    }

    /// <summary>
    /// Selects and clicks the first visible, interactable button that shows the label.
    /// </summary>
    void Click(string label)
    {
        foreach (Button button in FindObjectsOfType<Button>())
        {
            if (button.interactable && Array.Exists(button.GetComponentsInChildren<Text>(), t => t.text == label))
            {
                foreach (ISelectHandler handler in button.GetComponents<ISelectHandler>())
                {
                    handler.OnSelect(new BaseEventData());
                }
                button.onClick.Invoke();
                return;
            }
        }
    }

    void Show(Transform t, string indent)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        Button button = t.GetComponent<Button>();
        Text text = t.GetComponent<Text>();
        InputField field = t.GetComponent<InputField>();
        if (button)
        {
            Console.WriteLine(indent + "[" + string.Join(" | ", Array.ConvertAll(t.GetComponentsInChildren<Text>(), l => l.color == Color.yellow ? l.text + " (yellow)" : l.text)) + "]" + (button.interactable ? "" : " (disabled)"));
            return;
        }
        if (text && text.text != "")
        {
            Console.WriteLine(indent + text.text);
        }
        if (field)
        {
            Console.WriteLine(indent + field.name + ": <" + field.text + ">");
        }
        foreach (Transform child in t)
        {
            Show(child, indent + "  ");
        }
        if (t == gameMan.UI.UIRect)
        {
            Console.WriteLine("Camera FOV " + gameMan.mainCamera.worldCamera.fieldOfView + " effects " + string.Join(" ", Array.ConvertAll(gameMan.mainCamera.effects, e => e.enabled ? "on" : "off")));
            foreach (ShEntity entity in gameMan.clNetMan.entities)
            {
                ShPlayer player = entity as ShPlayer;
                if (player && player.gameObject.activeSelf)
                {
                    Console.WriteLine(player.username + " at " + player.GetPosition() + " holding " + player.curEquipable.itemName + " wearing " + string.Join(", ", Array.ConvertAll(Array.FindAll(player.curWearables, w => w), w => w.itemName)));
                }
            }
        }
    }
}
