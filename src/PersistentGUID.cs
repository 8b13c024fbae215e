/*
 * Gives an object an identifier string that the persistence components use to name its save
 * entries.
 */
using System;
using UnityEngine;

public class PersistentGUID : MonoBehaviour
{
    [HideInInspector] public string uid = Guid.NewGuid().ToString();
}
