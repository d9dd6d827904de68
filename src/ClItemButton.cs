/*
 * An inventory row for one item. Initialize places the row among its siblings in order of item
 * index and fills in the icon, name, weight, value and count. Opening the action menu instantiates
 * the item's prefab under the row and initializes its ClItem with this row's info, so the menu's
 * actions come from the item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClItemButton : ClButton
{    
    public Image image;
    public Text nameLabel;
    public Text weightLabel;
    public Text valueLabel;
    public Text countLabel;

    public ItemInfo itemInfo;

    public override void Initialize(ButtonInfo buttonInfo)
    {
        base.Initialize(buttonInfo);
        itemInfo = (ItemInfo)buttonInfo;

        // The row goes before the first sibling row whose item index is greater than or equal to
        // its own, and siblings without a ClItemButton still count toward the position. For
        // example, sibling rows with indices 2, 5 and 9 and an own index of 5 give position 1.
        int buttonIndex = 0;
        foreach (Transform sibling in buttonInfo.parent)
        {
            ClItemButton sibButton = sibling.GetComponent<ClItemButton>();
            if (sibButton && sibButton.itemInfo.invItem.item.index >= itemInfo.invItem.item.index)
            {
                break;
            }
            buttonIndex++;
        }
        buttonTransform.SetSiblingIndex(buttonIndex);

        ShItem item = itemInfo.invItem.item;
        if (item.texture)
        {
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            image.sprite = Sprite.Create(item.texture, new Rect(0, 0, item.texture.width, item.texture.height), Vector2.zero);
        } 

        nameLabel.text = item.itemName;
        weightLabel.text = item.weight.ToString() + " kg";

        // The value is shown only when the info requests it, and the count label is left unset
        // when the count is zero.
        if (itemInfo.showValue)
        {
            valueLabel.text = '$' + itemInfo.invItem.currentValue.ToString();
        }

        if (itemInfo.invItem.count > 0)
        {
            countLabel.text = itemInfo.invItem.count.ToString();
        }          
    }

    protected override ClActionable GetTargetActionable()
    {
        // A new item instance is created under this row each time the action menu opens.
        GameObject itemObject = Instantiate(itemInfo.invItem.item.gameObject, transform);
        ClItem clItem = itemObject.GetComponent<ClItem>();
        clItem.InitializeButton(itemInfo);
        return clItem;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        ((InventoryMenu)currentMenu).DestroyAmountPanel();
        base.OnSelect(eventData);
    }
}
