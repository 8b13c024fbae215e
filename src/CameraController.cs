/*
 * Makes the camera follow the player each frame, clamped inside the CameraBound rectangle, while
 * the camera's own z stays fixed.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraBound
{
	public float Left;
	public float Right;
	public float Top;
	public float Bottom;
}

public class CameraController : MonoBehaviour 
{
	public CameraBound Bounds;
	public float Speed = 1.0f;

	private SpriteRenderer _player;

	void Awake()
	{
		var player = GameObject.FindWithTag("Player");
		if (player != null)
		{
			_player = player.GetComponent<SpriteRenderer>();
		}
		else
		{
			Debug.Log("Cannot find object by tag 'Player'.");
		}
	}

	void Update()
	{
		// Each axis is clamped separately. For example, with Left -5 and Right 5, a player at x 8
		// gives a camera x of 5.
		var newPosition = new Vector3(
			Math.Min(Math.Max(_player.transform.position.x, Bounds.Left), Bounds.Right),
			Math.Min(Math.Max(_player.transform.position.y, Bounds.Bottom), Bounds.Top),
			transform.position.z);

		if (transform.position != newPosition)
		{
			transform.position = newPosition;
		}
	}
}
