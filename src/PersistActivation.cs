/*
 * Stores whether this object's renderer is on in a zip save, under the scene name, an activations
 * folder and the object's PersistentGUID, and restores that state on load.
 */
using UnityEngine;
using Ionic.Zip;

[RequireComponent(typeof(PersistentGUID))]
public class PersistActivation : MonoBehaviour, IPersistent
{
    #region IPersistent implementation

    public void Save(ZipFile zip)
    {
        string uid = GetComponent<PersistentGUID>().uid;
        string path = gameObject.scene.name + "/activations/" + uid;
        Reference<bool> data = new Reference<bool>(gameObject.GetComponent<Renderer>().enabled);

        ZipFileHelper.Save(zip, path, data);
    }

    public void Load(ZipFile zip)
    {
        string uid = GetComponent<PersistentGUID>().uid;
        string path = gameObject.scene.name + "/activations/" + uid;

        Reference<bool> data = ZipFileHelper.Load<Reference<bool>>(zip, path);
        // A save with no entry for this object leaves its current state alone.
        if (data == null)
        {
            return;
        }

        var interactable = GetComponent<Interactable>();
        // An Interactable is switched through its own Show and Hide rather than through the bare
        // renderer.
        if (interactable)
        {
            if (data.value)
            {
                interactable.Show();
            }
            else
            {
                interactable.Hide();
            }
        }
        else
        {
            gameObject.GetComponent<Renderer>().enabled = data.value;
        }
    }

    #endregion
}
