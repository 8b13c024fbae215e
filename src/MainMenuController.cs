/*
 * Main menu actions: start a new game, load a named save through the Bootstrap scene, quit, and
 * show or hide the options panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    private bool cancelUp = false;

    public void NewGame()
    {
        SceneManager.LoadScene("Intro");
    }
    
    void Update()
    {
        // cancelUp becomes true only after a frame without a Cancel press, so the press that
        // opened the panel cannot also close it; hiding resets it.
        if (!visible) {
            cancelUp = false;
            return;
        }

        if (cancelUp && Input.GetButtonDown("Cancel")) visible = false;

        cancelUp = !Input.GetButtonDown("Cancel");
        
    }

    public void OnLoadClicked()
    {
        var options = GameObject.FindGameObjectWithTag("OptionsCamera");
        // The typed file name is handed to LoadInfo, which survives the scene load.
        LoadInfo.instance.saveToLoad = options.transform.Find("Canvas/OptionsPanel/Filename").GetComponent<InputField>().text;
        Debug.Log("Setting savetoload to " + LoadInfo.instance.saveToLoad);
        SceneManager.LoadScene("Bootstrap");
    }

    public bool visible
    {
        get
        {
            return GameObject.FindGameObjectWithTag("OptionsCamera").GetComponent<Camera>().enabled;
        }

        set
        {
            var options = GameObject.FindGameObjectWithTag("OptionsCamera");
            options.GetComponent<Camera>().enabled = value;
            var canvas = options.transform.Find("Canvas").gameObject;
            canvas.GetComponent<GraphicRaycaster>().enabled = value;
            // The save list is refilled each time the panel opens.
            if (value)
            {
                canvas.transform.Find("OptionsPanel/FileList").GetComponent<SaveList>().Populate();
            }
        }
    }

    public void Exit()
    {
        Application.Quit();
    }
}
