/*
 * Drives Ink dialogue for the game: it builds the story from the script asset's text, binds the
 * story's external functions to scene actions, and steps through lines and choices. StartDialog
 * opens a dialogue at a path, hides the inventory and blocks world clicks, then AdvanceStory shows
 * one line. Later lines come from Update once Continue sets shouldContinue, any Wait has elapsed
 * and the player is not walking. Choices are laid out by DisplayChoices and answered through
 * Choose. EndStory writes the story state to Bootstrap; StartDialog reloads it next time, and Save
 * and Load move it to and from the zip save file.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Ionic.Zip;
using System;
using Ink.Runtime;
using System.Linq;

public class InkController : MonoBehaviour, IPersistent {
	/// <summary>
	/// Number of Text fields in the choice panel; choices are bottom-aligned against this count in
	/// both DisplayChoices and Choose.
	/// </summary>
	private const int maxNumChoices = 4;

	public DialogDisplay target;
	public DialogDisplay playerDialog;
	public GameObject choices;
    public TextAsset script;
    public AudioSource dialogSource;
    public AudioSource effectSource;

    Story story;
    
    /// <summary>
    /// Inventory visibility as it was when the dialogue started, restored by EndStory.
    /// </summary>
    bool wasInventoryVisible;
    /// <summary>
    /// Set by Continue and cleared by AdvanceStory and WalkTo; Update advances the story only while
    /// it is true.
    /// </summary>
    bool shouldContinue;
    bool inDialog;

    /// <summary>
    /// The speaker bubble's parent at dialogue start; lines without a speaker tag are shown there.
    /// </summary>
    Interactable defaultTarget;

    PlayerController _playerController;

    /// <summary>
    /// Seconds left before Update may advance again, set by the story's Wait function.
    /// </summary>
    private float wait;
    
	// Use this for initialization
    void Awake () {
		story = new Story(script.text);
        // Each lambda looks up scene objects by GameObject name at call time, and SingleOrDefault
        // throws if two matching objects share a name.
        story.BindExternalFunction<string>("WalkTo", name => {
            var target = FindObjectsOfType<Interactable>().SingleOrDefault(o => o.name == name);
            if (target == null) return;
            // Holds the story until Continue is called again so the walk can play out; Update also
            // refuses to advance while the player is in its Walk state.
            shouldContinue = false;
            _playerController.WalkTo(target);
        });
        story.BindExternalFunction<string>("PickUp", name => {
            var inventory = GameController.instance.GetComponent<InventoryController>();
            inventory.PickUp(name);
        });
        story.BindExternalFunction<string>("LookAt", name => {
            // The *Player* name first sets the player facing down; the name lookup below still
            // runs afterwards.
            if (name == "*Player*")
            {
                _playerController.Facing = FaceDirection.Down;
            }

            var target = FindObjectsOfType<Interactable>().SingleOrDefault(o => o.name == name);
            if (target == null) return;
            
            _playerController.UpdateSpriteFacing(target.transform.position);
        });
        story.BindExternalFunction<string>("Drop", name =>
        {
            var inventory = GameController.instance.GetComponent<InventoryController>();
            inventory.Drop(name);
        });
        story.BindExternalFunction<string>("Hide", name =>
        {
            // Objects in the scene with build index 2 are skipped unless they are the
            // PlayerController, so a same-named object there does not make SingleOrDefault throw.
            var target = FindObjectsOfType<Interactable>().SingleOrDefault(o => o.name == name && (o.gameObject.scene.buildIndex != 2 || o is PlayerController));
            if (target != null) target.Hide();
        });
        story.BindExternalFunction<string>("IsInInventory", name =>
        {
            var inventory = GameController.instance.GetComponent<InventoryController>();
            return inventory.IsInInventory(name);
        });
        story.BindExternalFunction<string>("Show", name =>
        {
            var target = FindObjectsOfType<Interactable>().SingleOrDefault(o => o.name == name && (o.gameObject.scene.buildIndex != 2 || o is PlayerController));
            if (target != null) target.Show();
        });
        story.BindExternalFunction<string, string>("Teleport", (scene, location) =>
        {
            Bootstrap.instance.LoadScene(scene, true, location);
        });
        story.BindExternalFunction<string>("PlayDialog", sound =>
        {
            // The clip is loaded by name from Resources/Audio; assigning it and calling Play
            // replaces any dialog line still playing, while PlaySound uses PlayOneShot so effects
            // can overlap.
            dialogSource.clip = Resources.Load<AudioClip>("Audio/" + sound);
            dialogSource.Play();
        });
        story.BindExternalFunction<string>("PlaySound", sound => effectSource.PlayOneShot(Resources.Load<AudioClip>("Audio/" + sound)));
        // Example: Wait(1.5) makes Update skip advancing for about 1.5 seconds of frame time.
        story.BindExternalFunction<float>("Wait", seconds => wait = seconds);
        story.BindExternalFunction<string>("TurnTo", direction =>
        {
            // Enum.Parse is case-sensitive here and throws on a name that is not a FaceDirection
            // member.
            _playerController.Facing = (FaceDirection)Enum.Parse(typeof(FaceDirection), direction);
        });
        story.BindExternalFunction<string, string>("GoToState", (name, state) =>
        {
            // Only "player", in any case, targets the player; other names are looked up among
            // Character objects.
            if (name.ToLower() == "player")
            {
                _playerController.AnimState = (ActorAnimState)Enum.Parse(typeof(ActorAnimState), state);
            } else
            {
                var character = FindObjectsOfType<Character>().SingleOrDefault(o => o.name == name);
                character.AnimState = (ActorAnimState)Enum.Parse(typeof(ActorAnimState), state);
            }
        });
        story.BindExternalFunction<string>("TurnInto", what =>
        {
            // Any argument other than goose, in any case, turns the player back.
            if (what.ToLower() == "goose")
            {
                _playerController.IsGoose = true;
            } else
            {
                _playerController.IsGoose = false;
            }
        });
        story.BindExternalFunction<string>("HasTurnedInto", what =>
        {
            if (what.ToLower() == "goose")
            {
                return _playerController.IsGoose;
            }
            return false;
        });
        story.BindExternalFunction<string>("Cutscene", name =>
        {
            // Plays the named state on every Animator whose layer 0 has it; the others are
            // skipped.
            foreach (var component in FindObjectsOfType<Animator>())
            {
                if (!component.HasState(0, Animator.StringToHash(name)))
                {
                    continue;
                }

                component.Play(name);
            }
        });

        // The player is found by tag after the bindings, which only use it when the story later
        // calls them.
        _playerController = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
    }

    /// <summary>
    /// Saved state is loaded first, so the chosen path starts from the latest variables and visit
    /// counts; a null path resumes from the saved position. Returns false before touching any UI
    /// when the path is unknown, so callers can fall back to another path.
    /// </summary>
    public bool StartDialog(string path) {
		// Start from where we left off last time
		if (Bootstrap.instance.storyState.Length > 0)
		{
			story.state.LoadJson(Bootstrap.instance.storyState);
		}

		if (path != null) {
			// ChoosePathString throws for an unknown knot or stitch; the catch turns that into
			// false.
			try {
				story.ChoosePathString (path);
			} catch {
				return false;
			}
		}

		// World clicks are blocked for the dialogue; EndStory or the visible setter turns them
		// back on.
		Camera.main.GetComponent<Physics2DRaycaster> ().enabled = false;
		inDialog = true;

		// Clear any existing dialog
		playerDialog.Clear ();
		target.Clear ();

		// Remembered so that lines without a speaker tag go back to the bubble's starting owner.
		defaultTarget = target.parent;

		// Read before AdvanceStory, so if the story ends at once, EndStory restores this value.
		wasInventoryVisible = GameController.instance.GetComponent<InventoryController>().visible;
		GameController.instance.GetComponent<InventoryController>().visible = false;

		// Start the story going
		AdvanceStory ();

        return true;
	}

    /// <summary>
    /// True once the story has visited the path at least once in the current state.
    /// </summary>
    public bool HasHappened(string name)
    {
        return VisitCountAt(name) > 0;
    }

    public int GetVariableState(string name)
    {
        // The cast expects the variable to hold an int; a boxed value of another type throws
        // InvalidCastException.
        return (int)story.variablesState[name];
    }

    public int VisitCountAt(string name)
    {
        return story.state.VisitCountAtPathString(name);
    }

	/// <summary>
	/// Maps a panel button index back to a story choice. Example: with 2 choices diff is 2, buttons
	/// 2 and 3 show choices 0 and 1, so clicking button 3 picks index 1. The chosen line is then
	/// shown in the player's bubble and the story waits for Continue.
	/// </summary>
	public void Choose(int _choiceIndex)
	{
		// Because we trim off the choices that disappear, there may be a mismatch between
		// the panel and our list.
		int diff = maxNumChoices - story.currentChoices.Count;
		// Offset the choice back to its original index
		int index = _choiceIndex - diff;
		
		story.ChooseChoiceIndex (index);

		// Story is ready to continue right now
		story.Continue ();

		ClearChoices ();

		// Show the current story segment
		playerDialog.Display (story.currentText);
	}

	void ClearChoices()
	{
		// Hide choices and choice text
		choices.transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Bottom-aligns the current choices: with 3 choices diff is 1, field 0 is hidden, fields 1 to
	/// 3 show choices 0 to 2, and the panel's top edge is lowered by 32 per missing choice (here
	/// 32). Expects at most maxNumChoices choices and at least that many Text children.
	/// </summary>
	public void DisplayChoices() {
		Debug.Log ("Num choices: " + story.currentChoices.Count);

		// Make sure the choice panel is visible
		choices.transform.localScale = Vector3.one;
		
		// Pull out choices and their respective text
		Text[] choiceFields = choices.GetComponentsInChildren<Text>();
		
		// We want to push the choice options up so new ones appear at the bottom.
		// Hide all choices not currently in use
		int diff = maxNumChoices - story.currentChoices.Count;
		for(int i = 0; i < diff; i++) {
			Text field = choiceFields[i];
			field.transform.localScale = Vector3.zero;
		}

		// Display all choice options
		for (int i = diff; i < story.currentChoices.Count + diff; ++i) {
			Choice choice = story.currentChoices[i - diff];
			Text field = choiceFields [i];
			field.text = choice.text;
			field.transform.localScale = Vector3.one;
		}

		// Grow panel upwards only if we have fewer than the max number of choices
		RectTransform panelRect = choices.transform.GetChild(0).GetComponent<RectTransform>();

		panelRect.offsetMax = new Vector2 (panelRect.offsetMax.x, -32 * diff);

        // With no choices and nothing left to read, the dialogue ends here instead of waiting for
        // Continue.
        if (story.currentChoices.Count == 0 && !story.canContinue)
        {
            EndStory();
        }
    }

	public void Continue()
	{
		shouldContinue = true;
	}
	
	/// <summary>
	/// Shows the next line, or the choices, or ends the dialogue when neither is left.
	/// </summary>
	void AdvanceStory()
	{
		if (!story)
		{
			return;
		}

		shouldContinue = false;

		ClearChoices ();
		
		// If we have a non-zero amount of text returned and no choices
		if(story.canContinue && story.currentChoices.Count == 0) {
			string text = story.Continue().Trim();
			// Example: "Goose # Honk" splits into two parts and shows Honk above the Interactable
			// named Goose; "#Hi" has an empty speaker and goes to the player bubble; a line with
			// no '#' or more than one goes whole to the default target.
			string[] speakerAndText = text.Split('#');

            if (speakerAndText.Length == 2)
            {
                if (speakerAndText[0].Length == 0)
                {
                    // The player bubble is found by tag here, not through the playerDialog field.
                    var dialog = GameObject.FindGameObjectWithTag("PlayerDialog").GetComponent<DialogDisplay>();
                    dialog.Display(text.Substring(1).Trim());
                }
                else
                {
                    var name = speakerAndText[0].Trim();
                    var interactables = FindObjectsOfType<Interactable>();
                    foreach (var interactable in interactables)
                    {
                        // If no Interactable has that name, the bubble keeps its last parent.
                        if (interactable != null && interactable.name == name)
                        {
                            target.parent = interactable;
                            break;
                        }
                    }

                    target.Display(speakerAndText[1].Trim());
                }
            } else
            {
                target.parent = defaultTarget;
                target.Display(text);
            }

		}
		else if (story.currentChoices.Count > 0)
		{
			DisplayChoices();
		}
		else
		{
            EndStory();
		}
	}

	/// <summary>
	/// Stores the state so a later StartDialog resumes from here, re-enables world clicks and
	/// restores the inventory visibility read in StartDialog.
	/// </summary>
	void EndStory()
	{
		Bootstrap.instance.storyState = story.state.ToJson();
		Camera.main.GetComponent<Physics2DRaycaster>().enabled = true;
		inDialog = false;

		GameController.instance.GetComponent<InventoryController>().visible = wasInventoryVisible;
	}

	public bool IsInDialog()
	{
		return inDialog;
	}

	#region Serialization

	/// <summary>
	/// Copies the saved story JSON into Bootstrap and then into the story; an empty string leaves
	/// the story as it is.
	/// </summary>
	public void Load(ZipFile zip)
	{
		ZipFileHelper.Load<string> (zip, "storyStates", ref Bootstrap.instance.storyState);

		// Load our story state so we can continue where we left off
		if (Bootstrap.instance.storyState.Length > 0)
		{
			story.state.LoadJson(Bootstrap.instance.storyState);
		}
	}
	
	/// <summary>
	/// Writes Bootstrap's copy, which only EndStory and Load refresh, so a save during a dialogue
	/// holds the state from before that dialogue.
	/// </summary>
	public void Save(ZipFile zip)
	{	
		ZipFileHelper.Save<string> (zip, "storyStates", Bootstrap.instance.storyState);
	}

	#endregion

	#region Visibility

	/// <summary>
	/// Showing the dialog camera and its UI raycaster turns the main camera's 2D raycaster off, and
	/// hiding turns it back on, so clicks reach either the dialog or the world.
	/// </summary>
	public bool visible
	{
		get
		{
			return GameObject.FindGameObjectWithTag("DialogCamera").GetComponent<Camera>().enabled;
		}

		set
		{
			var dialogCamera = GameObject.FindGameObjectWithTag("DialogCamera");
			dialogCamera.GetComponent<Camera>().enabled = value;
            dialogCamera.transform.Find("Dialog").GetComponent<GraphicRaycaster>().enabled = value;

			// Disable the main click sensor if we are visible
			var mainCamera = Camera.main;
			mainCamera.GetComponent<Physics2DRaycaster>().enabled = ! value;
		}
	}

    #endregion

    // Update is called once per frame
    private void Update()
    {
        // A pending Wait comes first: nothing advances until it counts down to zero or below.
        if (wait > 0)
        {
            wait -= Time.deltaTime;
            return;
        }

        // Don't allow dialogs while player is in motion.
        if (_playerController.AnimState == ActorAnimState.Walk) return;

        if (shouldContinue)
        {
            AdvanceStory();
        }
    }
}
