/*
 * Using this object moves it down one world unit, with no dialogue.
 */
using UnityEngine;

public class JumpTest : Interactable {
    public override void OnUse()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y - 1, transform.position.z);
    }
}
