/*
 * Loads the Bootstrap scene in single mode, replacing all open scenes, when LoadGame is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLoader : MonoBehaviour
{
	public void LoadGame()
	{
		SceneManager.LoadScene("Bootstrap");
	}
}
