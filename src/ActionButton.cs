/*
 * Highlights a UI text label in red and swaps the mouse cursor while the pointer is over it, then
 * restores both when the pointer leaves. Awake connects pointer enter and exit on the required
 * EventTrigger to the two handlers, and caches the InventoryController that the exit handler
 * checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(EventTrigger))]
public class ActionButton : MonoBehaviour 
{
	public Text text;
	public Texture2D cursorTexture;

	private Color originalColour;
	private InventoryController _inventoryController;

	void Awake()
	{
		EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerEnter;
		entry.callback.AddListener((eventData) => { OnMouseEnter(); });
		trigger.triggers.Add(entry);
		EventTrigger.Entry entry2 = new EventTrigger.Entry();
		entry2.eventID = EventTriggerType.PointerExit;
		entry2.callback.AddListener((eventData) => { OnMouseExit(); });
		trigger.triggers.Add(entry2);
		_inventoryController = FindObjectOfType<InventoryController>();
	}

	public void OnMouseEnter()
	{
		if (!text)
		{
			return;
		}

		Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);

		// The colour is captured on every enter, so exit restores whatever colour the label had
		// rather than a fixed one.
		originalColour = text.color;
		text.color = Color.red;
	}

	public void OnMouseExit()
	{
		if (!text)
		{
			return;
		}

		text.color = originalColour;

		// While an inventory item is held, the cursor stays as it is, so the item cursor is not
		// reset on exit.
		if (_inventoryController.currentItem != null)
		{
			return;
		}

		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
	}
}
