/*
 * Shows and hides the options screen, and sends Load and Save requests with the typed file name to
 * Bootstrap. Visibility is read from and written to the camera tagged OptionsCamera. Its canvas
 * raycaster is toggled with it, so hidden buttons take no clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsController : MonoBehaviour
{
    public bool visible
    {
        set
        {
            GameObject optionsCamera = GameObject.FindGameObjectWithTag("OptionsCamera");
            optionsCamera.GetComponent<Camera>().enabled = value;
            optionsCamera.transform.Find("Canvas").GetComponent<GraphicRaycaster>().enabled = value;
            if (value)
            {
                // Showing the screen refreshes the save list, so new or deleted files appear.
                transform.Find("FileList").GetComponent<SaveList>().Populate();
            }
        }
        get
        {
            GameObject camera = GameObject.FindGameObjectWithTag("OptionsCamera");
            return camera.GetComponent<Camera>().enabled;
        }
    }

    private bool cancelUp = false;

	// Update is called once per frame
	void Update ()
    {
        if (!visible)
        {
            cancelUp = false;
            return;
        }

        if (cancelUp && Input.GetButtonDown("Cancel"))
        {
            visible = false;
        }

        // cancelUp is true only after a visible frame with no fresh Cancel press, so the press
        // that opened the menu cannot also close it on the same frame.
        cancelUp = !Input.GetButtonDown("Cancel");
	}

    public void OnLoadClicked()
    {
        string name = transform.Find("Filename").GetComponent<InputField>().text;
        Bootstrap.instance.Load(name);
    }

    public void OnSaveClicked()
    {
        string name = transform.Find("Filename").GetComponent<InputField>().text;
        Bootstrap.instance.Save(name);
    }
}
