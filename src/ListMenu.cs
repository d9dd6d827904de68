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
    public GameObject rowPrefab;

    [NonSerialized]
    public GameObject currentActionMenu;

    public void DestroyActionMenu()
    {
        Destroy(currentActionMenu);
    }

    public virtual void Refill(params object[] args)
    {
    }

    /// <summary>
    /// A row from rowPrefab under the info's parent; clicking it opens its action menu.
    /// </summary>
    public void AddRow(ButtonInfo buttonInfo)
    {
        ClButton row = Instantiate(rowPrefab, buttonInfo.parent, false).GetComponent<ClButton>();
        row.button.onClick.AddListener(row.ShowActionMenu);
        row.Initialize(buttonInfo);
    }

    public void Clear(Transform parent)
    {
        foreach (Transform row in parent)
        {
            Destroy(row.gameObject);
        }
    }
}
