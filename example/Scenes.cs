/*
 * Builds each scene's objects in code. Register lists five builder methods in Engine.buildOrder.
 * Obj, Ui, Add, Sprite and Thing create objects with transforms, tags and components; OnClick
 * wires an EventTrigger click to an action, and Serialized sets private fields through reflection.
 * Bootstrap makes the shared objects: the game controllers, the hero, the HUD, dialog, options,
 * inventory and animation stage. Village and Forest each add a Level floor, start positions and
 * interactables. Several builders look objects up by tag or child path just after making them, so
 * the order of steps inside a builder matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scenes that the Unity editor would hold, in the game's build order, with the
/// objects, tags, child paths, fields and button wiring that the scripts look up. Art is blank.
/// </summary>
internal static class Scenes
{
    internal static void Register()
    {
        // Clearing first keeps a repeated Register, one per Host.Start, from listing each scene
        // twice.
        Engine.buildOrder.Clear();
        Engine.buildOrder.Add(("MainMenu", MainMenu));
        Engine.buildOrder.Add(("Intro", Intro));
        Engine.buildOrder.Add(("Bootstrap", Bootstrap));
        Engine.buildOrder.Add(("Village", Village));
        Engine.buildOrder.Add(("Forest", Forest));
    }

    /// <summary>
    /// Blank 1×1 textures used as cursor images, told apart only by name; being static, they are
    /// shared by every run.
    /// </summary>
    static readonly Texture2D hand = Blank("hand"), talk = Blank("talk"), keyPointer = Blank("keyPointer"), applePointer = Blank("applePointer");

    static Texture2D Blank(string name) => new Texture2D(1, 1) { name = name };

    /// <summary>
    /// A null parent leaves the object at the root; SetParent with false keeps x, y and z as local
    /// coordinates under the parent.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// UI objects get a RectTransform; a Text is added whenever text is not null, so "" still gives
    /// an empty Text, as the dialog displays and choices need.
    /// </summary>
    static GameObject Ui(string name, Transform parent, string text = null, string tag = "Untagged")
    {
        var go = new GameObject(name, typeof(RectTransform)) { tag = tag };
        go.transform.SetParent(parent, false);
        if (text != null) go.AddComponent<Text>().text = text;
        return go;
    }

    /// <summary>
    /// The init action runs right after AddComponent, so fields are set before the caller goes on.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        var c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    /// <summary>A button: the click of its EventTrigger calls the method a scene would wire.</summary>
    static GameObject OnClick(GameObject go, Action action)
    {
        // An existing EventTrigger is reused, so each call appends one more click entry; the event
        // data is ignored.
        var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        entry.callback.AddListener(data => action());
        trigger.triggers.Add(entry);
        return go;
    }

    /// <summary>Sets a private serialized field, as Unity's scene loading does.</summary>
    static void Serialized(object target, string field, object value)
    {
        // GetField with NonPublic does not return private fields that a base class declares, so
        // the loop climbs base types until one declares the field; if none does, type becomes null
        // and the loop throws.
        var type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) == null) type = type.BaseType;
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Every camera sits at y 0 and z -10, each at its own x: inventory 100, options 200, dialog
    /// 300 and AnimRoot 400.
    /// </summary>
    static Camera MakeCamera(string name, string tag, bool enabled, float x = 0, Transform parent = null)
    {
        var camera = Add<Camera>(Obj(name, parent, x, 0, -10, tag));
        camera.enabled = enabled;
        return camera;
    }

    /// <summary>
    /// Host.Hidden refuses UI under a canvas whose GraphicRaycaster is off, so raycasting false
    /// makes the canvas's contents unreachable.
    /// </summary>
    static Canvas MakeCanvas(string name, Transform parent, Camera camera, bool raycasting = true)
    {
        var go = Ui(name, parent);
        ((RectTransform)go.transform).sizeDelta = new Vector2(800, 600);
        Add<GraphicRaycaster>(go).enabled = raycasting;
        return Add<Canvas>(go, c => c.worldCamera = camera);
    }

    /// <summary>
    /// The sprite's bounds and the optional box collider share the same w×h size centred on the
    /// object; T is added last and returned.
    /// </summary>
    static T Sprite<T>(string name, Transform parent, float x, float y, float z, float w, float h, bool box = true) where T : Component
    {
        var go = Obj(name, parent, x, y, z);
        Add<SpriteRenderer>(go).sprite = new Sprite { bounds = new Bounds(Vector3.zero, new Vector3(w, h, 0)) };
        if (box) Add<BoxCollider2D>(go).size = new Vector2(w, h);
        return Add<T>(go);
    }

    /// <summary>
    /// Things are root objects with the hand cursor by default; the dialog point sits half the
    /// height plus 0.5 above the centre, so the Fox at (6, 0) with height 1 speaks at (6, 1).
    /// </summary>
    static T Thing<T>(string name, float x, float y, float w, float h, Vector2 walkTo, Texture2D cursor = null) where T : Interactable
    {
        var thing = Sprite<T>(name, null, x, y, 0, w, h);
        thing.cursorTexture = cursor ?? hand;
        thing.DialogPosition = new Vector2(x, y + h / 2 + 0.5f);
        thing.WalkToPosition = walkTo;
        return thing;
    }

    /// <summary>
    /// An existing PersistentGUID is reused, so the id can be set on an object that already has
    /// one.
    /// </summary>
    static void Persistent(GameObject go, string uid) => (go.GetComponent<PersistentGUID>() ?? go.AddComponent<PersistentGUID>()).uid = uid;

    static AudioClip Clip(string name) => Resources.Load<AudioClip>("Audio/" + name);

    /// <summary>Options camera, canvas and panel with the save list, a name field and its buttons.</summary>
    static void Options(Action load, Action save)
    {
        // The options camera starts disabled and its canvas is built with raycasting off.
        var camera = MakeCamera("OptionsCamera", "OptionsCamera", false, 200);
        var panel = Ui("OptionsPanel", MakeCanvas("Canvas", camera.transform, camera, false).transform);
        var fileList = Ui("FileList", panel.transform);
        // The FileList/Viewport/Content path is the one Host.Show reads the save rows from.
        Ui("Content", Ui("Viewport", fileList.transform).transform);
        var filename = Add<InputField>(Ui("Filename", panel.transform));
        // SaveList gets a row template and the name field.
        Add<SaveList>(fileList, s => { s.fileNamePrefab = SaveRow(); s.fileNameInput = filename; });
        OnClick(Ui("Load", panel.transform, "Load"), load);
        // The main menu passes no save action, so only Bootstrap's panel has a Save button.
        if (save != null) OnClick(Ui("Save", panel.transform, "Save"), save);
    }

    static GameObject SaveRow()
    {
        // The flag is set only while the row template is built; finally clears it even if building
        // throws.
        Engine.makingPrefab = true;
        try
        {
            var row = Ui("SaveRow", null);
            // Host.Show reads each row's FileName text as the save's name.
            Add<SelectableText>(Ui("FileName", row.transform, "")).cursorTexture = hand;
            Add<EventTrigger>(row.transform.Find("FileName").gameObject);
            Add<EventTrigger>(Ui("X", Ui("Delete", row.transform).transform, "X"));
            return row;
        }
        finally { Engine.makingPrefab = false; }
    }

    static void MainMenu()
    {
        // The main camera carries a Physics2DRaycaster for clicks on world objects.
        Add<Physics2DRaycaster>(MakeCamera("Main Camera", "MainCamera", true).gameObject);
        Add<LoadInfo>(Obj("LoadInfo"));
        // The menu canvas is a root with no camera, so Host.Hidden finds no camera for its
        // buttons.
        var canvas = MakeCanvas("Menu", null, null);
        var menu = Add<MainMenuController>(canvas.gameObject);
        var site = Add<SelfAdvertise>(canvas.gameObject);
        foreach (var (name, action) in new (string, Action)[] {
            ("NewGame", menu.NewGame), ("Load", () => menu.visible = true), ("Exit", menu.Exit), ("Site", site.OpenSite) })
        {
            var text = Ui(name, canvas.transform, name);
            Add<SelectableText>(text).cursorTexture = hand;
            OnClick(text, action);
        }
        Options(menu.OnLoadClicked, null);
    }

    static void Intro()
    {
        MakeCamera("Main Camera", "MainCamera", true);
        var intro = Obj("Intro");
        Add<AudioSource>(intro);
        // The clips are listed intro1 then intro2.
        Add<IntroHelper>(intro, h => h.clips.AddRange(new[] { Clip("intro1"), Clip("intro2") }));
        Add<GameLoader>(intro);
        var animator = Add<Animator>(intro);
        animator.AddState("Intro", 3);
        // The Intro state's events call PlaySound with 0 and then 1, and finally LoadGame.
        animator.AddEvent("Intro", 0, "PlaySound", 0);
        animator.AddEvent("Intro", 1, "PlaySound", 1);
        animator.AddEvent("Intro", 2, "LoadGame");
    }

    static void Bootstrap()
    {
        var mainCamera = MakeCamera("Main Camera", "MainCamera", true);
        Add<Physics2DRaycaster>(mainCamera.gameObject);
        // Left and Right are ±3.3 while Top and Bottom are both 0.
        Add<CameraController>(mainCamera.gameObject).Bounds = new CameraBound { Left = -3.3f, Right = 3.3f, Top = 0, Bottom = 0 };

        // GameController first: the dialog displays' Awake looks it up.
        var game = Obj("GameController", tag: "GameController");
        Add<GameController>(game);
        var ink = Add<InkController>(game);
        Add<InventoryController>(game);
        ink.dialogSource = Add<AudioSource>(game);
        ink.effectSource = Add<AudioSource>(game);
        // The script is read from Story.ink beside the executable; ReadAllText throws if the file
        // is missing.
        ink.script = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Story.ink")));

        // The hero's and the DialogStarter's Start come before Bootstrap's, which fires OnSceneChanged.
        var player = Sprite<PlayerController>("Player", null, 0, 0, 0, 1, 2);
        // The Player tag is what the Level background's click uses to find the hero.
        player.gameObject.tag = "Player";
        Add<Animator>(player.gameObject);
        player.Speed = 0.05f;
        // The footsteps clip is set to loop.
        player.footsteps = Add<AudioSource>(player.gameObject, a => { a.clip = Clip("footsteps"); a.loop = true; });
        player.cursorTexture = talk;
        // The dialog point is a private field, so it is set through reflection, 1.5 above the
        // hero.
        Serialized(player, "_DialogPosition", new Vector2(0, 1.5f));
        Add<PersistPosition>(player.gameObject);
        Persistent(player.gameObject, "player");
        Add<DialogStarter>(Obj("DialogStarter"));
        Add<Bootstrap>(Obj("Bootstrap"));

        var hud = MakeCanvas("HUD", null, mainCamera);
        var actionMenu = Add<ActionMenu>(Ui("ActionMenu", hud.transform, tag: "ActionMenu"));
        // The action menu is kept 40 units above its target.
        Add<ParentToGameObject>(actionMenu.gameObject).offset = new Vector2(0, 40);
        foreach (var (name, action) in new (string, Action)[] { ("Look", actionMenu.Look), ("Use", actionMenu.Use), ("Talk", actionMenu.Talk) })
        {
            var button = Ui(name, actionMenu.transform, name);
            // Each ActionButton gets its own Text and the hand cursor.
            Add<ActionButton>(button, b => { b.text = button.GetComponent<Text>(); b.cursorTexture = hand; });
            OnClick(button, action);
        }

        var dialogCamera = MakeCamera("DialogCamera", "DialogCamera", true, 300);
        var dialog = MakeCanvas("Dialog", dialogCamera.transform, dialogCamera);
        // Both displays share the ink's dialog audio source, a 2-second timeout and a 0.5
        // fade-out.
        ink.target = Add<DialogDisplay>(Ui("PartnerDialog", dialog.transform, "", "PartnerDialog"), d => { d.timeout = 2; d.fadeout = 0.5f; d.audioSource = ink.dialogSource; });
        ink.playerDialog = Add<DialogDisplay>(Ui("PlayerDialog", dialog.transform, "", "PlayerDialog"),
            d => { d.timeout = 2; d.fadeout = 0.5f; d.audioSource = ink.dialogSource; d.parent = player; d.colour = Color.white; });
        ink.choices = Ui("Choices", dialog.transform);
        // Zero scale keeps the choices collapsed, so Host lists none and refuses clicks on them.
        ink.choices.transform.localScale = Vector3.zero;
        var choicePanel = Ui("Panel", ink.choices.transform);
        for (int i = 0; i < 4; i++)
        {
            // The for variable is shared across iterations, so the copy is needed; without it
            // every button would call Choose(4).
            int index = i;
            OnClick(Ui("Choice" + i, choicePanel.transform, ""), () => ink.Choose(index));
        }

        // The actions look up OptionsController at click time, because it is only added on the
        // next line.
        Options(() => GameObject.FindObjectOfType<OptionsController>().OnLoadClicked(), () => GameObject.FindObjectOfType<OptionsController>().OnSaveClicked());
        // This lookup depends on the tag and the Canvas/OptionsPanel path that Options builds.
        Add<OptionsController>(GameObject.FindGameObjectWithTag("OptionsCamera").transform.Find("Canvas/OptionsPanel").gameObject);

        var inventory = MakeCamera("InventoryCamera", "InventoryCamera", false, 100);
        // The raycaster lets the items be clicked once the inventory camera is enabled.
        Add<Physics2DRaycaster>(inventory.gameObject);
        InventoryItem("Key", inventory.transform, -2, keyPointer, false);
        // Key starts hidden and Apple starts carried.
        InventoryItem("Apple", inventory.transform, 0, applePointer, true);

        var animRoot = MakeCamera("AnimRoot", "AnimRoot", false, 400);
        var stage = Add<Animator>(Ui("Stage", MakeCanvas("StageCanvas", animRoot.transform, animRoot).transform));
        stage.AddState("StageIdle", 1);
        stage.AddState("BrawlAnim", 2);
    }

    static void InventoryItem(string name, Transform inventory, float x, Texture2D pointer, bool carried)
    {
        // Items are children of the inventory camera at z 10; InventoryController finds them among
        // that camera's children.
        var item = Sprite<InventoryItem>(name, inventory, x, 0, 10, 1, 1);
        item.pointer = pointer;
        item.cursorTexture = hand;
        // The uid is "inventory-" plus the name, such as "inventory-Apple".
        Persistent(item.gameObject, "inventory-" + name);
        if (!carried) item.Hide();
    }

    /// <summary>Background (its click walks the hero) and a floor of polygons on layer 8 with a height map.</summary>
    static void Level(params Vector2[][] polygons)
    {
        // The 20×10 background sits at z 10, behind things at z 0, so click X Y picks them first.
        var background = Sprite<EventTrigger>("Background", null, 0, 0, 10, 20, 10).gameObject;
        // The hero is looked up by tag only when the background is clicked.
        OnClick(background, () => GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>().OnClick());
        var heightMap = new Texture2D(2, 10);
        for (int y = 0; y < 10; y++)
            for (int x = 0; x < 2; x++) heightMap.SetPixel(x, y, new Color(1, 1, 1, 1 - y * 0.05f));
        var floor = Obj("Floor", tag: "Floor");
        floor.layer = 8;
        var map = Add<NavigationMap>(floor, m => { m.HeightMap = heightMap; m.BackgroundObject = background; });
        // Polygons are indexed in the given order and named Area0, Area1 and so on.
        for (int i = 0; i < polygons.Length; i++) map.Polygons.Add(new SerializableNavPolygon { Index = i, Name = "Area" + i, Points = polygons[i] });
    }

    /// <summary>
    /// Corners run from bottom-left to bottom-right, top-right and top-left; Box(-3, -4.5f, 3,
    /// -2.5f) is 6 wide and 2 high.
    /// </summary>
    static Vector2[] Box(float left, float bottom, float right, float top) =>
        new[] { new Vector2(left, bottom), new Vector2(right, bottom), new Vector2(right, top), new Vector2(left, top) };

    /// <summary>
    /// The object's name doubles as its location.
    /// </summary>
    static void Start(string name, float x, float y, FaceDirection facing) =>
        Add<StartPosition>(Obj(name, null, x, y), s => { s.location = name; s.facing = facing; });

    static void Village()
    {
        // Three floor areas: the middle one is lower at the top (-2.5) than the two sides (-1).
        Level(Box(-9, -4.5f, -3, -1), Box(-3, -4.5f, 3, -2.5f), Box(3, -4.5f, 9, -1));
        Start("DefaultStartPosition", -6, -3, FaceDirection.Down);
        // FromForest sits by the Gate, on the right, facing left.
        Start("FromForest", 8, -2, FaceDirection.Left);

        var fox = Thing<Character>("Fox", 6, 0, 2, 1, new Vector2(6, -1.5f), talk);
        Add<FoxAnimationHelper>(fox.gameObject);
        Add<BrawlHelper>(fox.gameObject);
        // The SleepingDust particle system is a child of the Fox.
        Add<ParticleSystem>(Obj("SleepingDust", fox.transform));
        var animator = Add<Animator>(fox.gameObject);
        animator.AddState("FoxSleep", 1, new DebugOutput());
        // FoxSleep calls ThrowSleepingDust at 0.5, and Brawl calls StartBrawl at 0.2.
        animator.AddEvent("FoxSleep", 0.5f, "ThrowSleepingDust");
        animator.AddState("Brawl", 1);
        animator.AddEvent("Brawl", 0.2f, "StartBrawl");

        var scarecrow = Thing<Character>("Scarecrow", -6, 0.5f, 1, 2, new Vector2(-6, -1.5f), talk);
        Add<Animator>(scarecrow.gameObject);
        // The private field takes a float, so the enum value is cast.
        Serialized(scarecrow, "_animationHack", (float)ActorAnimState.Special);

        var key = Thing<Item>("Key", -8, -3.5f, 0.5f, 0.5f, new Vector2(-8, -3.5f));
        key.pointer = keyPointer;
        Persistent(key.gameObject, "village-key");

        var rock = Thing<JumpTest>("Rock", 0, -3.5f, 1, 1, new Vector2(0, -3));
        Add<PersistPosition>(rock.gameObject);
        Persistent(rock.gameObject, "village-rock");

        // The Gate leads to Forest, whose FromVillage start is on the left; Forest's Path leads
        // back to Village.
        Thing<Portal>("Gate", 8.5f, -3, 1, 3, new Vector2(8, -3)).targetName = "Forest";
    }

    static void Forest()
    {
        Level(Box(-9, -4.5f, 9, -1));
        Start("FromVillage", -7, -3, FaceDirection.Right);
        // The Owl is a plain Interactable with the talk cursor.
        Thing<Interactable>("Owl", 3, 0.5f, 1, 1, new Vector2(3, -1.5f), talk);
        Thing<Portal>("Path", -9, -3, 1, 3, new Vector2(-8, -3)).targetName = "Village";
    }
}
