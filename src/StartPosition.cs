/*
 * Marks a spot with a location name and a facing direction set in the inspector; it has no
 * behaviour.
 */
using UnityEngine;

public class StartPosition : MonoBehaviour
{
    public string location;
    public FaceDirection facing;
}
