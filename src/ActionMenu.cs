/*
 * Pop-up menu that passes the chosen action (look, use or talk) to its target Interactable and
 * then hides itself; hiding and showing scale the object to zero or one instead of deactivating
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionMenu : MonoBehaviour
{
	public Interactable target;

	public void Look()
	{
		target.OnLook();
		Hide();
	}

	public void Use()
	{
		target.OnUse();
		Hide();
	}

	public void Talk()
	{
		target.OnTalk();
		Hide();
	}

	public void Hide()
	{
		transform.localScale = Vector3.zero;
	}

	public void Show()
	{
		transform.localScale = Vector3.one;
		foreach (var text in gameObject.GetComponents<Text>())
		{
			text.color = Color.black;
		}
	}
}
