/*
 * Keeps one instance across scene loads to carry the save file name chosen in the menu into the
 * Bootstrap scene.
 */
using UnityEngine;

public class LoadInfo : MonoBehaviour
{
    public static LoadInfo instance;
    public string saveToLoad = string.Empty;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(instance);
        } else
        {
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }
    }
}
