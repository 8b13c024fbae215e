/*
 * An Interactable whose pointer click goes straight to OnUse, with a public target name field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Portal : Interactable
{
    public string targetName;

    public override void OnPointerClick(PointerEventData eventData)
    {
        OnUse();
    }
}
