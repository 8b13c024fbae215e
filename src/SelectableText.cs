/*
 * Highlights a UI Text on hover by turning it red and swapping in a custom cursor, then restores
 * both on exit. Awake adds an EventTrigger whose pointer enter and exit entries call the two
 * handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableText : MonoBehaviour {

    public Texture2D cursorTexture;

    private Color originalColour;

	// Use this for initialization
	void Awake () {
        EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry MouseEnter = new EventTrigger.Entry();
        MouseEnter.eventID = EventTriggerType.PointerEnter;
        MouseEnter.callback.AddListener(eventData => OnMouseEnter());
        trigger.triggers.Add(MouseEnter);

        EventTrigger.Entry MouseExit = new EventTrigger.Entry();
        MouseExit.eventID = EventTriggerType.PointerExit;
        MouseExit.callback.AddListener(eventData => OnMouseExit());
        trigger.triggers.Add(MouseExit);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnMouseEnter()
    {
        Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);
        // The colour is saved before it is changed so OnMouseExit can put it back. The cursor
        // hotspot is the texture's top-left corner.
        this.originalColour = GetComponent<Text>().color;
        GetComponent<Text>().color = Color.red;
    }

    public void OnMouseExit()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        GetComponent<Text>().color = this.originalColour;
    }
}
