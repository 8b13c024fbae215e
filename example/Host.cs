/*
 * Runs the game from typed commands. Start resets the engine, registers the scenes built in code
 * and loads MainMenu. Run parses one command, acts on it through pointer handlers, input fields or
 * Input.buttons, and then advances a frame. Frame steps the engine and prints only dialog text and
 * choice lists that changed, using the said dictionary and shownChoices as memory between frames.
 * Find and Hidden decide which object a name means and whether the pointer could reach it. Click
 * and Hover call the handlers found by walking up that object's parents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Plays Unity's part: starts at the main menu, turns typed commands into pointer events and
/// button presses, runs frames, and prints dialog lines and choices as they appear.
/// </summary>
internal static class Host
{
    /// <summary>
    /// The object that last got pointer-enter; Hover sends it pointer-exit before entering a new
    /// one, and Show reports it.
    /// </summary>
    static GameObject hovered;
    /// <summary>
    /// Last text seen per dialog display, so a line held on screen for many frames prints once; an
    /// empty text is stored too, so the same line shown again after being cleared prints again.
    /// </summary>
    static readonly Dictionary<DialogDisplay, string> said = new Dictionary<DialogDisplay, string>();
    /// <summary>
    /// The same memory for the joined choice list.
    /// </summary>
    static string shownChoices = "";

    internal static bool quitting => Application.quitting;

    /// <summary>
    /// Engine.Reset comes first so objects from an earlier run are gone; the Host fields are then
    /// cleared because they may still refer to those objects. A null saveFolder leaves
    /// persistentDataPath as it was. The closing Frame prints whatever the first frame shows.
    /// </summary>
    internal static void Start(string saveFolder = null)
    {
        Engine.Reset();
        if (saveFolder != null) Application.persistentDataPath = saveFolder;
        hovered = null;
        said.Clear();
        shownChoices = "";
        // Fills the build order with the scene builders before MainMenu is loaded by name.
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Frame();
    }

    internal static void Frame()
    {
        Engine.Frame();
        foreach (var display in Object.FindObjectsOfType<DialogDisplay>())
        {
            string text = display.GetComponent<Text>().text;
            said.TryGetValue(display, out var before);
            // Only non-empty text that differs from this display's last seen text is printed,
            // prefixed with the speaker.
            if (text.Length > 0 && text != before) Console.WriteLine(Speaker(display) + ": " + text);
            said[display] = text;
        }
        // Two visible choices give, for example, "Choice0 Yes  Choice1 No", so the printed object
        // names can be passed straight to click.
        string choices = string.Join("  ", VisibleChoices());
        if (choices.Length > 0 && choices != shownChoices) Console.WriteLine("choices: " + choices);
        shownChoices = choices;
    }

    /// <summary>
    /// With Unity's bool conversion an unset parent gives "Narrator"; the player's dialog display
    /// has the hero as parent, so its lines print under the name "Player".
    /// </summary>
    static string Speaker(DialogDisplay display) => display.parent ? display.parent.name : "Narrator";

    static IEnumerable<string> VisibleChoices()
    {
        var ink = Object.FindObjectOfType<InkController>();
        // While nothing is on offer the choices object is collapsed to zero scale, and then no
        // choice is listed even if its texts remain.
        if (!ink || ink.choices.transform.localScale == Vector3.zero) return new string[0];
        // Each choice text must pass Hidden, so choices under a collapsed panel or a disabled
        // camera or raycaster are left out; each entry is the object name followed by its text.
        return ink.choices.GetComponentsInChildren<Text>().Where(t => Hidden(t.gameObject) == null).Select(t => t.name + " " + t.text);
    }

    /// <summary>Runs one command line and then one frame (wait: several); false ends the loop.</summary>
    internal static bool Run(string line)
    {
        // Anything after # is dropped, then the line splits once at the first space: "type
        // Filename my save # note" gives "type" and "Filename my save". A blank or comment-only
        // line returns true without running a frame.
        var words = line.Split('#')[0].Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "click": Click(rest); break;
            case "hover": Hover(rest); break;
            // The button name goes into Input.buttons before the frame below runs.
            case "press": Input.buttons.Add(rest); break;
            case "type":
                // Splits the field name from the text once, so the text may contain spaces; with
                // no text the field is set to "".
                var parts = rest.Split(' ', 2);
                var field = Find(parts[0])?.GetComponent<InputField>();
                if (field == null) Console.WriteLine("no input field " + parts[0]);
                else field.text = parts.Length > 1 ? parts[1] : "";
                break;
            // The when clause sends an unparsable number to the help text; the invariant culture
            // means "0.5" is always half a second.
            case "wait" when float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                // Fifty frames a second: wait 1 gives 50 frames, 49 here and the last from the
                // Frame after the switch; wait 0 or less runs only that last one.
                int frames = (int)Math.Round(seconds * 50);
                // The loop stops early once the game quits.
                for (int i = 1; i < frames && !quitting; i++) Frame();
                break;
            case "show": Show(); break;
            // quit and the help text both return without running a frame.
            case "quit": return false;
            default: Console.WriteLine("commands: click NAME | click X Y, hover NAME, press BUTTON, type NAME TEXT, wait SECONDS, show, quit"); return true;
        }
        Frame();
        // A frame that starts quitting also ends the command loop.
        return !quitting;
    }

    /// <summary>A live object by name, or by a path such as OptionsPanel/Save; visible ones first.</summary>
    internal static GameObject Find(string path)
    {
        // Only the first slash splits, so "OptionsPanel/FileList/Viewport" looks up
        // "FileList/Viewport" under each object named OptionsPanel.
        var parts = path.Split('/', 2);
        // Every live engine object with a matching name is a candidate, rooted or not; a candidate
        // without the child path is dropped.
        var found = Engine.objects.Where(o => o.live && o.name == parts[0])
            .Select(o => parts.Length > 1 ? o.transform.Find(parts[1])?.gameObject : o).Where(o => o != null).ToList();
        // The first reachable match wins; otherwise the first hidden one is returned so Click can
        // say why it is refused; null when nothing matches.
        return found.FirstOrDefault(o => Hidden(o) == null) ?? found.FirstOrDefault();
    }

    /// <summary>Why the pointer cannot reach the object, as Unity's raycasters would see it; null when it can.</summary>
    internal static string Hidden(GameObject go)
    {
        // A zero x scale on the object or any ancestor hides it; only x is checked.
        for (var t = go.transform; t != null; t = t.parent)
            if (t.localScale.x == 0) return go.name + " is hidden";
        var canvas = go.GetComponentInParent<Canvas>();
        // The conditional operator binds looser than ??, so a UI object takes only its canvas's
        // parent camera (none for a root canvas), while a world object falls back to Camera.main.
        var camera = canvas ? canvas.GetComponentInParent<Camera>() : go.GetComponentInParent<Camera>() ?? Camera.main;
        if (camera != null && !camera.enabled) return go.name + " is hidden: its camera is off";
        // UI objects are reached through their canvas's GraphicRaycaster and need no collider.
        if (canvas)
        {
            var raycaster = canvas.GetComponent<GraphicRaycaster>();
            return raycaster == null || !raycaster.enabled ? go.name + ": its raycaster is off" : null;
        }
        var collider = go.GetComponent<Collider2D>();
        var renderer = go.GetComponent<Renderer>();
        // World objects need an enabled Collider2D and, if they have a renderer, an enabled one.
        if (collider == null || !collider.enabled || (renderer != null && !renderer.enabled)) return go.name + " is hidden";
        var physics = camera ? camera.GetComponent<Physics2DRaycaster>() : null;
        // They also need an enabled Physics2DRaycaster on their camera, such as the one Scenes
        // adds to the inventory camera.
        return physics == null || !physics.enabled ? go.name + ": its raycaster is off" : null;
    }

    /// <summary>
    /// Walks from the object up through its parents and returns all T components of the first level
    /// that has any, so a child's handlers shadow its parent's; an empty list when none has any.
    /// </summary>
    static List<T> Handlers<T>(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var handlers = t.gameObject.GetComponents<T>().ToList();
            if (handlers.Count > 0) return handlers;
        }
        return new List<T>();
    }

    static void Click(string target)
    {
        GameObject go;
        Input.mouseDown = true;
        var xy = target.Split(' ');
        // Two invariant-culture numbers are read as a world point; anything else is taken as an
        // object name.
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
        {
            var point = new Vector2(x, y);
            // Candidates are enabled colliders covering the point with a click handler on
            // themselves or an ancestor; the lowest z wins, so at (6, 0) the Fox at z 0 beats the
            // Background at z 10.
            go = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point) && Handlers<IPointerClickHandler>(c.gameObject).Count > 0)
                .OrderBy(c => c.transform.position.z).Select(c => c.gameObject).FirstOrDefault();
            if (go == null) { Console.WriteLine("nothing to click at " + target); return; }
            // The pointer moves to the point's screen position so handlers reading
            // Input.mousePosition see it.
            Input.mousePosition = Camera.main.WorldToScreenPoint(point);
        }
        else if ((go = Find(target)) == null) { Console.WriteLine("no object " + target); return; }
        else if (Camera.main) Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
        // Coordinate hits are checked too, so a collider seen through a disabled camera is
        // refused.
        var reason = Hidden(go);
        if (reason != null) { Console.WriteLine("refused: " + reason); return; }
        var data = new PointerEventData();
        // Every handler on the nearest level gets the same new, empty PointerEventData.
        foreach (var handler in Handlers<IPointerClickHandler>(go)) handler.OnPointerClick(data);
    }

    static void Hover(string target)
    {
        var go = Find(target);
        if (go == null) { Console.WriteLine("no object " + target); return; }
        var data = new PointerEventData();
        // Exit goes to the previous object before enter goes to the new one, even when both are
        // the same; hovering does not consult Hidden.
        if (hovered) foreach (var handler in Handlers<IPointerExitHandler>(hovered)) handler.OnPointerExit(data);
        hovered = go;
        foreach (var handler in Handlers<IPointerEnterHandler>(go)) handler.OnPointerEnter(data);
    }

    static void Show()
    {
        // Only scenes with a non-negative build index are listed, each with its index.
        Console.WriteLine("scenes: " + string.Join(", ", Engine.scenes.Where(s => s.buildIndex >= 0).Select(s => s.name + " (" + s.buildIndex + ")")));
        if (Camera.main) Console.WriteLine("camera: " + (Vector2)Camera.main.transform.position);
        var player = Object.FindObjectOfType<PlayerController>();
        if (player)
            Console.WriteLine($"hero: position {player.transform.position} scale {player.transform.localScale.x:0.00} facing {player.Facing} state {player.AnimState}{(player.IsGoose ? " (goose)" : "")}");
        // Build indexes above 2 skip MainMenu, Intro and Bootstrap in Scenes.Register's order, so
        // the hero is not listed; a disabled renderer shows as "(hidden)" and characters add their
        // animation state.
        var things = Object.FindObjectsOfType<Interactable>().Where(i => i.gameObject.scene.buildIndex > 2)
            .Select(i => i.name + (i.GetComponent<Renderer>().enabled ? " " + (Vector2)i.transform.position : " (hidden)") + (i is Character c ? " " + c.AnimState : ""));
        if (things.Any()) Console.WriteLine("objects: " + string.Join(", ", things));
        foreach (var display in Object.FindObjectsOfType<DialogDisplay>().Where(d => d.GetComponent<Text>().text.Length > 0))
            Console.WriteLine("dialog: " + Speaker(display) + ": " + display.GetComponent<Text>().text);
        foreach (var choice in VisibleChoices()) Console.WriteLine("choice: " + choice);
        var inventory = Object.FindObjectOfType<InventoryController>();
        if (inventory)
        {
            // Items are named only when the controller reports them as carried.
            var items = Object.FindObjectsOfType<InventoryItem>().Where(i => inventory.IsInInventory(i.name)).Select(i => i.name);
            Console.WriteLine("inventory: " + (inventory.visible ? "shown" : "hidden") + ", holds " + string.Join(", ", items)
                + (inventory.currentItem ? "; held: " + inventory.currentItem.name : ""));
        }
        Console.WriteLine("cursor: " + (Cursor.current ? Cursor.current.name : "default"));
        var hoveredText = hovered ? hovered.GetComponent<Text>() : null;
        if (hoveredText) Console.WriteLine("hover: " + hovered.name + (hoveredText.color == Color.red ? " (red)" : ""));
        var menu = Object.FindObjectOfType<ActionMenu>();
        // The action menu counts as open unless its scale is zero.
        if (menu && menu.transform.localScale != Vector3.zero) Console.WriteLine("action menu: " + (menu.target ? menu.target.name : ""));
        var options = GameObject.FindGameObjectWithTag("OptionsCamera");
        // The options line appears only while the OptionsCamera is enabled.
        if (options && options.GetComponent<Camera>().enabled)
        {
            var panel = options.transform.Find("Canvas/OptionsPanel");
            // Rows already queued for destruction are skipped, so a deleted save drops out of the
            // list in the same frame.
            var rows = panel.Find("FileList/Viewport/Content").Cast<Transform>().Where(r => !Engine.pendingDestroy.Contains(r.gameObject));
            Console.WriteLine("options: open, name '" + panel.Find("Filename").GetComponent<InputField>().text + "', saves: "
                + string.Join(", ", rows.Select(r => r.Find("FileName").GetComponent<Text>().text)));
        }
        var sounds = Object.FindObjectsOfType<AudioSource>().SelectMany(a => a.Playing()).ToList();
        if (sounds.Count > 0) Console.WriteLine("sounds: " + string.Join(", ", sounds));
        var states = Object.FindObjectsOfType<Animator>().Where(a => a.currentState != null).Select(a => a.name + " " + a.currentState);
        var animRoot = GameObject.FindGameObjectWithTag("AnimRoot");
        // The AnimRoot camera note is added only when some animation is listed.
        if (states.Any()) Console.WriteLine("animations: " + string.Join(", ", states) + (animRoot && animRoot.GetComponent<Camera>().enabled ? "; AnimRoot camera on" : ""));
        var particles = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying).Select(p => p.name).ToList();
        if (particles.Count > 0) Console.WriteLine("particles: " + string.Join(", ", particles));
    }
}
