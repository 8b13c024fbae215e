/*
 * An Interactable that needs the two persistence components and carries a pointer texture.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(PersistActivation))]
[RequireComponent(typeof(PersistentGUID))]
[System.Serializable]
public class Item : Interactable {
	public Texture2D pointer;
}
