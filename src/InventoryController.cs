using System.Linq;
using UnityEngine;

/// <summary>
/// The inventory is seen through the camera tagged "InventoryCamera"; its children are the
/// inventory items, shown while carried.
/// </summary>
public class InventoryController : MonoBehaviour
{
    private Item _currentItem;

    public bool visible
    {
        get
        {
            return GameObject.FindGameObjectWithTag("InventoryCamera").GetComponent<Camera>().enabled;
        }

        set
        {
            GameObject.FindGameObjectWithTag("InventoryCamera").GetComponent<Camera>().enabled = value;
        }
    }

    /// <summary>
    /// The held item; holding one sets the cursor to its pointer, letting go resets it.
    /// </summary>
    public Item currentItem
    {
        get
        {
            return _currentItem;
        }

        set
        {
            _currentItem = value;
            Cursor.SetCursor(value ? value.pointer : null, Vector2.zero, CursorMode.Auto);
        }
    }

    private InventoryItem Find(string name)
    {
        var inventoryCamera = GameObject.FindGameObjectWithTag("InventoryCamera");
        return inventoryCamera.GetComponentsInChildren<InventoryItem>().FirstOrDefault(i => i.name == name);
    }

    public void PickUp(string name)
    {
        Find(name).Show();
    }

    public void Drop(string name)
    {
        var item = Find(name);
        item.Hide();
        if (currentItem == item)
        {
            currentItem = null;
        }
    }

    public bool IsInInventory(string name)
    {
        var item = Find(name);
        return item != null && item.GetComponent<Renderer>().enabled;
    }
}
