using UnityEngine;
using System;

/// <summary>
/// A menu of rows under a content Transform, with at most one open action menu.
/// </summary>
public class ListMenu : MonoBehaviour
{
    [SerializeField]
    protected GameMan gameMan;
    public Transform content;

    [NonSerialized]
    public GameObject currentActionMenu;

    public void DestroyActionMenu()
    {
        if (currentActionMenu)
        {
            Destroy(currentActionMenu);
            currentActionMenu = null;
        }
    }

    public virtual void Refill(params object[] args)
    {
    }
}
