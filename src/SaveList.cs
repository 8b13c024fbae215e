/*
 * Rebuilds the options screen's list of save files each time Populate runs. Every *.save file in
 * the persistent data folder gets a row made from the prefab. Clicking a row's name copies that
 * name into the Filename field. Clicking its X deletes the save through GameController and
 * rebuilds the list.
 */
using UnityEngine;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveList : MonoBehaviour
{
    public GameObject fileNamePrefab;

    public InputField fileNameInput;

    public void Populate()
    {
        GameObject content = transform.Find("Viewport/Content").gameObject;

        foreach (Transform c in content.transform)
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are added after them.
            Destroy(c.gameObject);
        }

        InputField inputField = transform.parent.Find("Filename").GetComponent<InputField>();

        string[] files = Directory.GetFiles(Application.persistentDataPath, "*.save");
        foreach (var f in files)
        {
            GameObject o = Instantiate(fileNamePrefab, Vector3.zero, Quaternion.identity);
            // Passing false keeps the prefab's local layout rather than its world position.
            o.transform.SetParent(content.transform, false);

            string saveName = Path.GetFileNameWithoutExtension(f);
            o.transform.Find("FileName").GetComponent<Text>().text = saveName;
            EventTrigger filenameTrigger = o.transform.Find("FileName").GetComponent<EventTrigger>();
            EventTrigger.Entry click_filename = new EventTrigger.Entry();
            click_filename.eventID = EventTriggerType.PointerClick;
            click_filename.callback = new EventTrigger.TriggerEvent();
            // saveName is declared inside the loop body, so each row's callbacks capture their own
            // name.
            UnityEngine.Events.UnityAction<BaseEventData> filenameCallback = data => inputField.text = saveName;
            click_filename.callback.AddListener(filenameCallback);
            filenameTrigger.triggers.Add(click_filename);

            EventTrigger deleteTrigger = o.transform.Find("Delete/X").GetComponent<EventTrigger>();
            EventTrigger.Entry deleteEvent = new EventTrigger.Entry();
            deleteEvent.eventID = EventTriggerType.PointerClick;
            deleteEvent.callback = new EventTrigger.TriggerEvent();
            UnityEngine.Events.UnityAction<BaseEventData> deleteCallback = data =>
            {
                GameController.DeleteSave(saveName);
                Populate();
            };
            deleteEvent.callback.AddListener(deleteCallback);
            deleteTrigger.triggers.Add(deleteEvent);
        }
    }

	void Update () {
	}
}
