// Makes the objects of the scenes "Startup" and "MainGame" as Unity's scene files would: the names,
// children, serialized fields and button listeners that the scripts look up. Sprites are blank placeholders.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Each maker is registered with UnityHost.AddScene under the name that SceneManager.LoadScene is
/// later given.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        UnityHost.AddScene("Startup", MakeStartup);
        UnityHost.AddScene("MainGame", MakeMainGame);
    }

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var g = new GameObject(name);
        // Without a parent the object becomes a scene root, which is where At starts its search.
        if (parent != null) g.transform.parent = parent;
        // Panels made inactive stay out of Show's output and can't be clicked until something
        // activates them.
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// Each component gets its own named child, so it is reachable by a path such as
    /// "StartupPage/EnterRoom/Join".
    /// </summary>
    static T Add<T>(string name, Transform parent, bool active = true) where T : Component, new() => Make(name, parent, active).AddComponent<T>();

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Button Click(string name, Transform parent, UnityAction call)
    {
        var b = Add<Button>(name, parent);
        b.onClick.AddListener(call);
        return b;
    }

    static Image Picture(Component c, Sprite sprite)
    {
        var i = c.gameObject.AddComponent<Image>();
        i.sprite = sprite;
        return i;
    }

    /// <summary>
    /// A blank sprite carries only a name, which Show prints after "image".
    /// </summary>
    static Sprite Blank(string name) => new Sprite { name = name };

    // Sets serialized fields, given as name, value, name, value ...
    static void Set(object target, params object[] fields)
    {
        // Arguments alternate between field name and value. NonPublic lets private serialized
        // fields be filled. A name that matches no instance field makes GetField return null, so
        // SetValue throws.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
    }

    static void StaticResources()
    {
        // Seven avatar sprites match avatar IDs 0 to 6 from Random.Range(0, 7), and tool sprites
        // are indexed by tool type. Both scenes call this because each scene builds its own
        // objects.
        var res = Make("StaticResources").AddComponent<StaticResourcesRefScript>();
        res.AvatarSprites = Enumerable.Range(0, 7).Select(i => Blank("avatar" + i)).ToArray();
        res.ToolSprites = Enumerable.Range(0, 2).Select(i => Blank("tool" + i)).ToArray();
    }

    static void MakeStartup()
    {
        var page = Make("StartupPage");
        var startup = page.AddComponent<StartupPageScript>();
        // Templates sit under this inactive holder, so they never show or take clicks themselves.
        var prefabs = Make("Prefabs", page.transform, false);

        var changeName = Add<ChangeNameScript>("ChangeName", page.transform, false);
        // The word template is a Button with a child Text named "Text", handed to ChangeNameScript
        // as WordButtonPref.
        var word = Add<Button>("Word", prefabs.transform);
        Label("Text", word.transform);
        Set(changeName, "DisplayName", Label("DisplayName", changeName.transform), "WordContainer", Make("Words", changeName.transform).transform, "WordButtonPref", word.gameObject);
        Click("Delete", changeName.transform, changeName.OnDeleteWord);
        Click("NewWords", changeName.transform, changeName.OnGenerateNewWord);
        Click("Random", changeName.transform, changeName.OnGenerateRandomName);
        Click("Confirm", changeName.transform, changeName.OnConfirm);
        Click("Cancel", changeName.transform, changeName.OnCancel);

        var enter = Add<EnterRoomScript>("EnterRoom", page.transform, false);
        Set(enter, "DisplayNumber", Label("Number", enter.transform));
        for (int i = 0; i < 10; i++)
        {
            // Copying i into n gives each digit button its own value; capturing the loop variable
            // would make every button pass 10, its value after the loop.
            var n = i;
            Click(i.ToString(), enter.transform, () => enter.OnEnterNumber(n));
        }
        Click("Back", enter.transform, enter.OnBackSpace);
        Click("Join", enter.transform, enter.OnJoin);
        Click("Cancel", enter.transform, enter.Close);

        var room = Add<InRoomScript>("InRoom", page.transform, false);
        var players = Make("Players", room.transform);
        // Four hidden slots, Player0 to Player3, each with Frame/Avatar, TeamOwner, Status and
        // PlayerName children.
        for (int i = 0; i < 4; i++)
        {
            var slot = Make("Player" + i, players.transform, false);
            Add<Image>("Avatar", Make("Frame", slot.transform).transform);
            Add<Image>("TeamOwner", slot.transform).sprite = Blank("owner");
            Add<Image>("Status", slot.transform);
            Label("PlayerName", slot.transform);
        }
        var buttons = Make("Buttons", room.transform);
        var ready = Click("Ready", buttons.transform, room.OnClickReady);
        // Ready starts non-interactable, so "click" reports it disabled until something enables
        // it.
        ready.interactable = false;
        Label("Text", ready.transform, "准备");
        Click("Leave", buttons.transform, room.OnClickLeave);
        Set(room, "RoomTitle", Label("Title", room.transform), "ReserveTime", Label("ReserveTime", room.transform), "PlayerAvatarContainer", players.transform,
            "Buttons", buttons, "Tip", Label("Tip", room.transform), "ReadyColor", Color.green, "NotReadyColor", Color.gray);

        var local = Add<LocalGameScript>("LocalGame", page.transform, false);
        // The two sprites are shared: Simple and Small start checked, Hard and Large unchecked.
        Sprite on = Blank("radio_checked"), off = Blank("radio_unchecked");
        Set(local, "RatioChecked", on, "RatioUncheck", off,
            "SimpleRatio", Picture(Click("Simple", local.transform, () => local.ChooseSimple(true)), on),
            "HardRatio", Picture(Click("Hard", local.transform, () => local.ChooseSimple(false)), off),
            "SmallRatio", Picture(Click("Small", local.transform, () => local.ChooseSmall(true)), on),
            "LargeRatio", Picture(Click("Large", local.transform, () => local.ChooseSmall(false)), off));
        Click("Start", local.transform, local.StartLocalGame);
        Click("Close", local.transform, local.Close);

        var tip = Add<GlobalTipScript>("GlobalTip", page.transform, false);
        Set(tip, "DisplayText", Label("Text", tip.transform));

        Click("ChangeNameButton", page.transform, startup.OnChangeName);
        // Only the name button goes through StartupPageScript, which also fills in the current
        // name; the other two just show their panels.
        Click("EnterRoomButton", page.transform, () => enter.gameObject.SetActive(true));
        Click("LocalGameButton", page.transform, () => local.gameObject.SetActive(true));
        // StartupPageScript's Awake subscribes to events on these three panels, so they must be
        // set on it.
        Set(startup, "ChangeName", changeName, "EnterRoom", enter, "InRoom", room);
        StaticResources();
        Make("EventSystem");
    }

    static void MakeMainGame()
    {
        StaticResources();
        var logic = Make("GameLogic").AddComponent<GameLogic>();
        // The inactive root Prefabs holder keeps the tool item template out of view.
        var prefabs = Make("Prefabs", null, false);

        var menu = Make("GameMenu").AddComponent<GameMenuScript>();
        var dialog = Add<FullScreenDialogScript>("FullScreen", menu.transform, false);
        Set(dialog, "DisplayText", Label("Text", dialog.transform));
        Click("Confirm", dialog.transform, () => dialog.ClickButton(true));
        Click("Cancel", dialog.transform, () => dialog.ClickButton(false));
        var greenHand = Make("GreenHand", menu.transform, false);
        Label("Text", greenHand.transform, "玩法说明");
        Click("Close", greenHand.transform, () => greenHand.SetActive(false));
        Sprite soundOn = Blank("sound_on");
        // SoundSprite index 0 is the sound-on picture and index 1 the sound-off picture; the mute
        // button starts on index 0.
        Set(menu, "FullScreen", dialog.gameObject, "SoundSprite", new[] { soundOn, Blank("sound_off") }, "MuteButton", Picture(Click("Mute", menu.transform, menu.OnMute), soundOn),
            "BackGroundMusic", Add<AudioSource>("Music", menu.transform), "GreenHandUI", greenHand);
        Click("Back", menu.transform, menu.OnGoBack);
        Click("GreenHandButton", menu.transform, menu.OnGreenHand);

        var inventory = Make("Inventory").AddComponent<InventoryScript>();
        var info = Add<ToolInfoScript>("ToolInfo", inventory.transform, false);
        Set(info, "ToolImage", Add<Image>("Icon", info.transform), "UseButton", Click("Use", info.transform, info.OnUse));
        Click("Close", info.transform, inventory.HideToolInfo);
        var item = Add<InventoryItemScript>("ToolItem", prefabs.transform);
        item.gameObject.AddComponent<Button>().onClick.AddListener(item.OnClick);
        Set(item, "ToolImage", Add<Image>("Icon", item.transform), "ToolCountText", Label("Count", item.transform));
        // GL links the inventory to the GameLogic made above.
        Set(inventory, "ToolInfoUI", info, "ToolContainer", Make("Tools", inventory.transform).transform, "GL", logic, "ToolItemPref", item.gameObject);
        // GameLogic.Start subscribes to this menu's OnQuit, and its Update fills this inventory
        // once an adapter is assigned.
        Set(logic, "Inventory", inventory, "GameMenu", menu);

        var gameTip = Make("GameTip").AddComponent<GameTipScript>();
        Set(gameTip, "GameTipText", Label("Text", gameTip.transform), "ImageBG", Add<Image>("Background", gameTip.transform));
    }
}
