/*
 * Scene-level singleton that hides the action menu, stops the player and resets the cursor at
 * start. It maps the Menu and Inventory buttons to the options and inventory screens and deletes
 * save files by name. Bootstrap, DialogDisplay and DialogStarter fetch the InkController from its
 * object through the static instance.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    public static GameController instance = null;
    protected ActionMenu _actionMenu;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A second GameController removes only its own component; unlike Bootstrap, the
            // instance is not kept across scene loads.
            Destroy(this);
            return;
        }

        _actionMenu = GameObject.FindGameObjectWithTag("ActionMenu").GetComponent<ActionMenu>();
    }

    void Start()
    {
        _actionMenu.Hide();
        PlayerController player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
        player.Stop();
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public static void DeleteSave(string saveName)
    {
        string persistentPath = Application.persistentDataPath + "/" + saveName + ".save";
        // Rejects names that would put the file outside persistentDataPath, such as one containing
        // a path separator.
        if (Path.GetDirectoryName(persistentPath) != Application.persistentDataPath)
        {
            return;
        }
        if (!File.Exists(persistentPath))
        {
            return;
        }
        File.Delete(persistentPath);
    }
    
    void Update()
    {
        if (Input.GetButtonDown("Menu"))
        {
            OptionsController optionsController = FindObjectOfType<OptionsController>();
            // Menu only opens the options screen; pressing it while the screen is visible does
            // nothing here.
            if (!optionsController.visible)
            {
                optionsController.visible = true;
            }
        }
        else if (Input.GetButtonDown("Inventory"))
        {
            var inventoryController = GetComponent<InventoryController>();
            inventoryController.visible = !inventoryController.visible;
            // The menu is looked up again on each Inventory press instead of reusing the reference
            // cached in Awake.
            _actionMenu = GameObject.FindGameObjectWithTag("ActionMenu").GetComponent<ActionMenu>();
            _actionMenu.Hide();
        }
    }
}
