/*
 * Starts the InkController's dialog with a null name when its object starts; StartDialog can be
 * called again to do the same.
 */
using UnityEngine;

public class DialogStarter : MonoBehaviour
{
	InkController inkController;

	void Awake()
	{
		inkController = GameController.instance.GetComponent<InkController>();
	}

    void Start()
    {
        StartDialog();
    }

    public void StartDialog()
    {
        inkController.StartDialog(null);
    }
}
