using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// A small menu of the actions an actionable offers: one button per action whose test passes.
/// </summary>
public class ButtonActionMenu : MonoBehaviour
{
    public GameObject buttonPrefab;

    /// <summary>
    /// Each button is labelled by its action's name without "Action", runs it and closes the menu.
    /// </summary>
    public void InitializeButtonActionMenu(GameMan gameMan, ClActionable actionable, Vector2 position)
    {
        transform.position = new Vector3(position.x, position.y, 0f);
        actionable.RefreshActions();
        foreach (Action action in actionable.actions)
        {
            if (action.testMethod != null && ((Func<bool>)action.testMethod)())
            {
                GameObject button = Instantiate(buttonPrefab, transform, false);
                button.GetComponent<Text>().text = action.actionName.Replace("Action", "");
                Delegate actionMethod = action.actionMethod;
                button.GetComponent<Button>().onClick.AddListener(() =>
                {
                    actionMethod.DynamicInvoke();
                    Destroy(gameObject);
                });
            }
        }
    }
}
