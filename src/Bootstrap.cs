/*
 * Persistent singleton that owns scene switching and the saved game state. Scenes load additively,
 * and the loading flag drops any LoadScene call made while a load is under way. After a load it
 * waits a frame, then SetupAfterLoad restores state, raises OnSceneChanged, places the player and
 * runs each interactable's init dialog. Game state is an in-memory ZipFile: every IPersistent
 * object writes into it in UpdateState and reads from it in RestoreState. Save and Load move it to
 * and from a .save file under persistentDataPath.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
	public delegate void OnSceneChangedEvent();

	public delegate void OnSceneUnloadingEvent();
	
	public static Bootstrap instance = null;
	private string sceneName;
	/// <summary>
	/// Set in LoadScene and cleared only in SetupAfterLoad.
	/// </summary>
	private bool loading = false;
	internal string storyState = string.Empty;
	private InkController _inkController;
	ZipFile gameState = new ZipFile();
	public event OnSceneUnloadingEvent OnSceneUnloading;
	public event OnSceneChangedEvent OnSceneChanged;

	public void LoadScene(string name, bool saveState, string location)
	{
		if (loading)
			return;
		loading = true;
		StartCoroutine(LoadSceneInternal(name, saveState, location));
	}

	IEnumerator LoadSceneInternal(string name, bool saveState, string location)
	{
		yield return 0;
		if (saveState)
		{
			UpdateState();
		}

		bool initInteractables = false;
		
		// A null location forces the scene to reload even when its name has not changed; Load
		// relies on this when it restores a save.
		if (sceneName != name || location == null)
		{
			OnSceneUnloading();
			
			SceneManager.UnloadScene(sceneName);
			sceneName = name;
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);

			initInteractables = true;
		}

		StartCoroutine(OnSceneLoaded(location, initInteractables));
	}

	IEnumerator OnSceneLoaded(string location, bool initInteractables)
	{
		// An additive LoadScene finishes on the next frame, so setup waits one frame before it
		// looks for the new scene's objects.
		yield return 0;
		SetupAfterLoad(location, initInteractables);
	}

	void Start()
	{
		_inkController = GameController.instance.GetComponent<InkController>();

		string saveToLoad = LoadInfo.instance ? LoadInfo.instance.saveToLoad : string.Empty;
		Debug.Log("SavetoLoad: " + saveToLoad);
		if (saveToLoad.Length > 0)
		{
			Load(saveToLoad);
		}
		else
		{
			// With no save to load, setup runs here at DefaultStartPosition with initBootstrap
			// set, so Bootstrap-scene interactables get their init dialogs this one time.
			SetupAfterLoad("DefaultStartPosition", true, true);
		}
	}
	
	void SetupAfterLoad (string location, bool initInteractables, bool initBootstrap = false)
	{
		loading = false;
		RestoreState();
		OnSceneChanged();

		PlayerController player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
		player.Stop();

		// Start positions are matched by GameObject name. With no match, for example the null
		// location used after loading a save, the player keeps its position and only its scale is
		// refreshed.
		var target = FindObjectsOfType<StartPosition>().FirstOrDefault(p => p.name == location);
		if (target != null)
		{
			player.Teleport(target.transform.position, target.facing);
		}
		else
		{
			player.UpdateScale();
		}

		if (initInteractables)
		{
			var targets = FindObjectsOfType<Interactable>();
			foreach (var i in targets)
			{
				// Outside the first setup, interactables in the Bootstrap scene (build index 2) are
				// skipped so their init dialogs run only once.
				if (!initBootstrap)
				{
					if (i.gameObject.scene.buildIndex == 2)
						continue;
				}
				_inkController.StartDialog(i.gameObject.name + ".init");
			}
		}
	}
	
    void Awake()
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(instance);
        }
        else
        {
			// Only the duplicate component is destroyed; its GameObject stays.
			DestroyImmediate(this);
            return;
        }

		// sceneName must hold the loaded scene so the first scene change unloads it.
		sceneName = "Village";
		SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

	void UpdateState()
	{
		var persistents = FindObjectsOfType<Object>();
		foreach (var persistent in persistents)
		{
			var iPersistent = persistent as IPersistent;
			if (iPersistent == null)
				continue;
			iPersistent.Save(gameState);
		}

		// The current scene name goes under the "bootstrap" key so Load knows which scene to open.
		gameState.Save("bootstrap", sceneName);

		// The archive is written to bytes and reopened from a writable stream over a copy of them,
		// which replaces gameState.
		var memoryStream = new MemoryStream();
		gameState.Save(memoryStream);

		var tempStream = new MemoryStream(memoryStream.ToArray(), true);
		gameState = ZipFile.Read(tempStream);
	}

	void RestoreState()
	{
		var persistents = FindObjectsOfType<Object>();
		foreach (var persistent in persistents)
		{
			var iPersistent = persistent as IPersistent;
			if (iPersistent == null)
				continue;

			iPersistent.Load(gameState);
		}
	}

	public void Load(string saveName = "autosave")
	{
		string persistentPath = Application.persistentDataPath + "/" + saveName + ".save";
		// A missing file makes Load return without changing anything. Otherwise the whole file is
		// read into memory and its stored scene is loaded with a null location, which forces the
		// reload and skips saving.
		if (!File.Exists(persistentPath))
		{
			return;
		}

		var tempStream = new MemoryStream(File.ReadAllBytes(persistentPath), true);
		gameState = ZipFile.Read(tempStream);
		
		string newScene = gameState.Load<string>("bootstrap");
		LoadScene(newScene, false, null);
	}

	public void Save(string saveName = "autosave")
	{
		UpdateState();

		var memoryStream = new MemoryStream();
		gameState.Save(memoryStream);
		byte[] array = memoryStream.ToArray();
		// gameState is reopened from the saved bytes before the file write and again afterwards,
		// so it always ends up as a fresh read of that byte array.
		var tempStream = new MemoryStream(array);
		gameState = ZipFile.Read(tempStream);

		string persistentPath = Application.persistentDataPath + "/" + saveName + ".save";
		gameState.Save(persistentPath);
		tempStream = new MemoryStream(array, true);
		gameState = ZipFile.Read(tempStream);
	}
}
