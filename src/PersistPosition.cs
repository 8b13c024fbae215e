/*
 * Saves and restores this object's world position in a zip save, keyed by scene name, a positions
 * folder and the object's PersistentGUID.
 */
using Ionic.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PersistentGUID))]
public class PersistPosition : MonoBehaviour, IPersistent
{
    /// <summary>
    /// Copies a Vector3 into three public float fields and back, with an empty constructor beside
    /// the copying one.
    /// </summary>
    [System.Serializable]
    public class SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3()
        {
        }

        public SerializableVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
    }

    public void Save(ZipFile zip)
    {
        string uid = GetComponent<PersistentGUID>().uid;
        string path = gameObject.scene.name + "/positions/" + uid;
        SerializableVector3 data = new SerializableVector3(transform.position);

        ZipFileHelper.Save(zip, path, data);
    }

    public void Load(ZipFile zip)
    {
        string uid = GetComponent<PersistentGUID>().uid;
        string path = gameObject.scene.name + "/positions/" + uid;

        SerializableVector3 data = ZipFileHelper.Load<SerializableVector3>(zip, path);
        // With no stored entry the position is left as it is.
        if (data == null)
        {
            return;
        }

        transform.position = data.ToVector3();
    }
}
