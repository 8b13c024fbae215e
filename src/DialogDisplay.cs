/*
 * Shows one dialog line over its speaker, keeps it on screen for a time scaled to the line's
 * length, fades it out and then asks the InkController to continue. Display sets the text,
 * switches the speaking Character to Talk and starts the countdown. Update counts time down from
 * timeout*factor to -fadeout, lets a click skip ahead, and waits for a playing voice clip to
 * finish before clearing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class DialogDisplay : MonoBehaviour
{
	public float timeout;
	public float fadeout;
	public Interactable parent;
	public AudioSource audioSource;

	public Color colour = Color.white;

	private Character character;
	private InkController controller;
	private float time;
	private bool mouseDown;
	private float factor = 1f;

	void Awake()
	{
		controller = GameController.instance.GetComponent<InkController>();
		// Starting below -fadeout keeps Update idle until the first Display.
		time = -fadeout - 1f;
	}

	/// <summary>
	/// Maps a world point to anchored coordinates centred on the canvas and clamps the rect inside
	/// it. For example, a canvas 800 wide and a point at 75% of the screen give x 200; a rect 300
	/// wide limits x to ±250.
	/// </summary>
	public static Vector2 GetScreenPosition(Vector2 position, Canvas canvas, RectTransform rt)
	{
		float width = canvas.GetComponent<RectTransform>().sizeDelta.x;
		float height = canvas.GetComponent<RectTransform>().sizeDelta.y;

		float wp = Camera.main.WorldToScreenPoint(position).x / Screen.width;
		float hp = Camera.main.WorldToScreenPoint(position).y / Screen.height;

		float x = width * wp - width / 2.0f;
		float y = hp * height - height / 2.0f;

		x = Mathf.Clamp(x, (-width + rt.rect.width) / 2, (width - rt.rect.width) / 2);
		y = Mathf.Clamp(y, (-height + rt.rect.height) / 2, (height - rt.rect.height) / 2);

		return new Vector2(x, y);
	}

	void Update()
	{
		if (time < -fadeout)
		{
			return;
		}

		if (parent != null)
		{
			GetComponent<RectTransform>().anchoredPosition = GetScreenPosition(parent.DialogPosition, GetComponentInParent<Canvas>(), GetComponent<RectTransform>());
		}

		var current = Input.GetMouseButtonDown(0);
		// A press in the previous frame skips to the end of the fade, but only once at least 0.1 s
		// of the line has passed.
		if (time < timeout * factor - 0.1f && mouseDown && !current)
		{
			time = -fadeout;
			audioSource.Stop();
		}
		mouseDown = current;

		time -= Time.deltaTime;

		var text = GetComponent<Text>();
        if (fadeout > 0)
		{
		    // Alpha stays at 1 while time is positive, then falls linearly to 0 as time goes from
		    // 0 to -fadeout.
		    text.color = new Color(colour.r, colour.g, colour.b, Mathf.Clamp01(1 + time / fadeout));
        }
		else
		{
		    text.color = new Color(colour.r, colour.g, colour.b, 1);
        }

		if (time <= -fadeout)
		{
			// While the clip plays, time is held at -fadeout, so the text stays invisible and
			// Continue waits for the clip.
			if (audioSource.isPlaying)
			{
				Debug.Log(audioSource.time + " / " + (audioSource.clip.length - 0.5));
				time = -fadeout;
				return;
			}
			if (character != null)
			{
				character.AnimState = ActorAnimState.Idle;
			}
			text.color = new Color(colour.r, colour.g, colour.b, 0);
			Clear();
			controller.Continue();
		}
	}

	public void Restart()
	{
		time = timeout * factor;
	}

	public void Clear()
	{
		GetComponent<Text>().text = String.Empty;
		if (character != null)
		{
			character.AnimState = ActorAnimState.Idle;
		}
		character = null;
	}

	public void Display(string text)
	{
		text = text.Trim();
		
		// A line that is empty or only whitespace is skipped straight to the next one.
		if (text.Length == 0)
		{
			Clear();
			controller.Continue();
			return;
		}

		GetComponent<Text>().text = text;

		// Lines longer than 32 characters stay up longer: 64 characters gives factor 2, which
		// means twice the timeout.
		factor = Mathf.Max(text.Length / 32.0f, 1);
		character = parent ? parent.GetComponent<Character>() : null;
		if (character != null)
		{
			character.AnimState = ActorAnimState.Talk;
		}

		Restart();
	}
}
