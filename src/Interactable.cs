/*
 * Base for clickable scene objects: pointer events change the cursor, and a click either uses the
 * held inventory item on this object or opens the action menu aimed at it. The verb handlers start
 * Ink dialogue at paths built from the GameObject name, such as Door.look or Door.item_Key,
 * through the InkController on the GameController. Dialog and walk-to positions are stored
 * relative to the object, and Hide and Show toggle its rendering and clicking together.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Interactable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
    protected DialogDisplay _partnerDialog;
    protected InkController _inkController;

    public Texture2D cursorTexture;

    [SerializeField]
    private Vector2 _DialogPosition;
    /// <summary>
    /// Stored in local space and returned in world space, so the point follows the object. Example:
    /// local (0, 1) on an unscaled, unrotated object at (5, 0) gives (5, 1); the setter converts
    /// back and drops z.
    /// </summary>
    public Vector2 DialogPosition
    {
        get {
            return transform.TransformPoint(new Vector3(_DialogPosition.x, _DialogPosition.y, 0));
        }
        set
        {
            _DialogPosition = transform.InverseTransformPoint(new Vector3(value.x, value.y, 0));
        }
    }

    [SerializeField]
    private Vector2 _WalkToPosition;
    public Vector2 WalkToPosition
    {
        get
        {
            return transform.TransformPoint(new Vector3(_WalkToPosition.x, _WalkToPosition.y, 0));
        }
        set
        {
            _WalkToPosition = transform.InverseTransformPoint(new Vector3(value.x, value.y, 0));
        }
    }

    /// <summary>
    /// Caches the InkController on the GameController object and the partner bubble found by tag;
    /// every verb handler needs both.
    /// </summary>
    protected void Start() {
        var gameController = GameController.instance;
        _inkController = gameController.GetComponent<InkController>();
        _partnerDialog = GameObject.FindGameObjectWithTag ("PartnerDialog").GetComponent<DialogDisplay> ();
    }

    public virtual void OnLook() {
        _partnerDialog.parent = this;
        _inkController.StartDialog(name + ".look");
    }

    /// <summary>
    /// Use and item verbs fall back to global.no when the object has no matching stitch; look and
    /// talk show nothing in that case.
    /// </summary>
    public virtual void OnUse() {
        _partnerDialog.parent = this;
        bool hasDialog = _inkController.StartDialog(name + ".use");
        if (!hasDialog)
        {
            _inkController.StartDialog("global.no");
        }
    }

    public virtual void OnTalk() {
        _partnerDialog.parent = this;
        _inkController.StartDialog(name + ".talk");
    }

    public virtual void OnItem(Item item) {
        _partnerDialog.parent = this;
        bool hasDialog = _inkController.StartDialog(name + ".item_" + item.name);
        if (!hasDialog)
        {
            _inkController.StartDialog("global.no");
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // While an item is held the cursor is left as it is.
        if (GameController.instance.GetComponent<InventoryController>().currentItem)
        {
            return;
        }

        Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);
    }
    
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (GameController.instance.GetComponent<InventoryController>().currentItem)
        {
            return;
        }

        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        var inventoryController = GameController.instance.GetComponent<InventoryController>();
        
        // Using an item clears the selection whatever the dialogue outcome.
        if (inventoryController.currentItem)
        {
            OnItem(inventoryController.currentItem);

            inventoryController.currentItem = null;
        }
        else
        {
            var actionMenuObject = GameObject.FindGameObjectWithTag("ActionMenu");
            var actionMenu = actionMenuObject.GetComponent<ActionMenu>();
            actionMenu.Show();
            actionMenu.target = this;
            // The menu is anchored to this object through ParentToGameObject.
            actionMenu.GetComponent<ParentToGameObject>().parent = gameObject;
        }
    }

    /// <summary>
    /// Disables the renderer, UI image and box collider, so the object can neither be seen nor
    /// clicked.
    /// </summary>
    public void Hide()
    {
        var renderer = GetComponent<Renderer>();
        if (renderer)
        {
            renderer.enabled = false;
        }

        var image = GetComponent<UnityEngine.UI.Image>();
        if (image)
        {
            image.enabled = false;
        }

        var collider = GetComponent<BoxCollider2D>();
        if (collider)
        {
            collider.enabled = false;
        }

        // Child renderers are hidden too, and Show enables them again.
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            if (r)
            {
                r.enabled = false;
            }
        }
    }

    public void Show()
    {
        var renderer = GetComponent<Renderer>();
        if (renderer)
        {
            renderer.enabled = true;
        }

        var image = GetComponent<UnityEngine.UI.Image>();
        if (image)
        {
            image.enabled = true;
        }

        var collider = GetComponent<BoxCollider2D>();
        if (collider)
        {
            collider.enabled = true;
        }

        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            if (r)
            {
                r.enabled = true;
            }
        }
    }
}
