/*
 * Opens a fixed web address in the system's default handler when OpenSite is called.
 */
using UnityEngine;

public class SelfAdvertise : MonoBehaviour
{
    public void OpenSite()
    {
        Application.OpenURL("http://studio.example");
    }
}
