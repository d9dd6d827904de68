/*
 * The client side of an equipable item. While the player's zoom flag is set, it zooms the camera,
 * and when the flag clears it zooms back out. It also offers inventory actions that bind the item
 * to one of four equipment slots or unbind it back to hands.
 */
using UnityEngine;
using System.Collections;

public class ClEquipable : ClItem
{
    [SerializeField]
    protected ShEquipable equipable;

    public float zoomFactor = 0;
    public Transform zoomT;
    private float zoomAmount = 1;

    #region Utility

    public virtual void StartZoom()
    {
        // Zooming is skipped while the player is switching equipment or when the camera is not on
        // the player.
        if (equipable.player.switching || !equipable.player.gameMan.mainCamera.onPlayer)
        {
            return;
        }
        StartCoroutine(SetZoom());
    }

    /// <summary>
    /// Runs until the player's zoom flag changes or the target is reached. zoomAmount moves between
    /// 1 and zoomFactor at 3*zoomFactor per second, and because it is a field, a later run starts
    /// from where this one stopped.
    /// </summary>
    protected IEnumerator SetZoom()
    {
        MainCamera mainCamera = equipable.gameMan.mainCamera;
        float normalFOV = mainCamera.defaultFOV;
        float zoomFOV = mainCamera.defaultFOV / zoomFactor;

        bool zoom = equipable.player.clPlayer.zoom;
        bool stop = false;

        // The first-person camera is parented to zoomT only when zooming in and zoomT exists;
        // otherwise it goes back under the world camera.
        if (zoom && zoomT)
        {
            mainCamera.firstPersonT.parent = zoomT;
        }
        else
        {
            mainCamera.firstPersonT.parent = mainCamera.worldCameraT;
        }

        while (equipable.player.clPlayer.zoom == zoom)
        {
            float zoomDelta = Time.deltaTime * zoomFactor * 3;
            if (zoom)
            {
                zoomAmount += zoomDelta;
                if (zoomAmount > zoomFactor)
                {
                    zoomAmount = zoomFactor;
                    stop = true;
                }
            }
            else
            {
                zoomAmount -= zoomDelta;
                if (zoomAmount < 1)
                {
                    zoomAmount = 1;
                    stop = true;
                }
            }

            // Maps zoomAmount to a 0..1 value. For example, with zoomFactor 4 and zoomAmount 2.5,
            // interp is 0.5, so the field of view sits halfway between the default and a quarter
            // of it.
            float interp = (zoomAmount - 1) / (zoomFactor - 1);
            if (zoomT)
            {
                Vector3 normalPos = mainCamera.worldCameraT.position;
                Quaternion normalRot = mainCamera.worldCameraT.rotation;

                Vector3 zoomPos = zoomT.position;
                Quaternion zoomRot = zoomT.rotation;

                // Both the position and the rotation blend between the world camera's pose and
                // zoomT's pose.
                mainCamera.firstPersonT.position = Vector3.Lerp(normalPos, zoomPos, interp);
                mainCamera.firstPersonT.rotation = Quaternion.Slerp(normalRot, zoomRot, interp);
            }

            float zoomFOVNew = Mathf.Lerp(normalFOV, zoomFOV, interp);
            mainCamera.firstPersonCamera.fieldOfView = zoomFOVNew;
            // The world camera gets the same field of view, so the two cameras stay matched.
            mainCamera.worldCamera.fieldOfView = zoomFOVNew;
         
            // The clamped final value is applied before the loop breaks, so the end state is
            // exact.
            if (stop)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    #endregion

    public bool BindKeyTest()
    {
        // Binding is offered on unequipped inventory rows and unbinding on equipped ones.
        return ButtonTest() && buttonInfo.type == ButtonType.Unequipped;
    }

    public bool UnBindKeyTest()
    {
        return ButtonTest() && buttonInfo.type == ButtonType.Equipped;
    }


    public void UnBindKeyAction()
    {
        // Every slot that holds this item index is reset to hands, so an item bound to several
        // slots is cleared from all of them.
        ShEquipable[] equipables = buttonInfo.myPlayer.clPlayer.equipable;
        for (int i = 0; i < equipables.Length; i++)
        {
            if (equipables[i].index == entity.index)
            {
                buttonInfo.myPlayer.clPlayer.ChangeEquipment(i, buttonInfo.myPlayer.gameMan.hands);
            }
        }
        inventoryMenu.Refill();
    }

    /// <summary>
    /// Slot i is 0 to 3 for BindKey1Action to BindKey4Action. The inventory menu is refilled
    /// afterward so the rows reflect the change.
    /// </summary>
    private void Equip(int i)
    {
        buttonInfo.myPlayer.clPlayer.ChangeEquipment(i, buttonInfo.gameMan.entityMan.GetEntity<ShEquipable>(entity.index));
        inventoryMenu.Refill();
    }

    public void BindKey1Action()
    {
        Equip(0);
    }

    public void BindKey2Action()
    {
        Equip(1);
    }

    public void BindKey3Action()
    {
        Equip(2);
    }

    public void BindKey4Action()
    {
        Equip(3);
    }
}
