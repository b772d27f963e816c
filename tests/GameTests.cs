/*
 * Drives the game's scripts through text commands given to Program.Run (clicks on object paths,
 * peer actions, key presses and waits) and then checks the resulting UI, room and scene state.
 * xunit makes a new instance for each fact, so the constructor's Disconnect and Program.Start run
 * before every test. Parallel runs are turned off because the stub engine keeps its state in
 * statics (loaded scenes, running coroutines, Time, Input), which concurrent tests would share.
 * Helpers look objects up by hierarchy path through Program.At and read their components.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the scripts through the example's scenes and commands, as a player would.
public class GameTests
{
    public GameTests()
    {
        PhotonNetwork.Disconnect();
        Program.Start();
    }

    static void Run(params string[] lines)
    {
        foreach (var line in lines) Program.Run(line);
    }

    /// <summary>
    /// GetComponent yields null when the object lacks T, so a wrong component type surfaces later
    /// as a NullReferenceException in TextAt or in the caller.
    /// </summary>
    static T At<T>(string path) => Program.At(path).GetComponent<T>();
    static string TextAt(string path) => At<Text>(path).text;
    /// <summary>
    /// activeInHierarchy is false when any ancestor is inactive, so a panel under a hidden parent
    /// counts as not shown.
    /// </summary>
    static bool Shown(string path) => Program.At(path).activeInHierarchy;

    /// <summary>
    /// Each character becomes a click on the child of that name under EnterRoom; "12" clicks
    /// EnterRoom/1 and then EnterRoom/2.
    /// </summary>
    static void Type(string digits)
    {
        foreach (var d in digits) Run("click StartupPage/EnterRoom/" + d);
    }

    // A peer makes a private 2-seat room and the local player joins it by number.
    static void JoinRoom(string peer, string room)
    {
        // The peer must create the room before the local player types its number, and the 2 seats
        // make the room full once the local player joins.
        Run($"peer {peer} create {room} 2", "click StartupPage/EnterRoomButton");
        Type(room);
        Run("click StartupPage/EnterRoom/Join", "wait 0.3");
    }

    static GameLogic StartLocalGame(string seats = "Small", string ai = "Simple")
    {
        // The defaults pick the Small and Simple radio buttons, and the 1 s wait lets MainGame
        // load before GameLogic is looked up.
        Run("click StartupPage/LocalGameButton", "click StartupPage/LocalGame/" + seats, "click StartupPage/LocalGame/" + ai, "click StartupPage/LocalGame/Start", "wait 1");
        return At<GameLogic>("GameLogic");
    }

    [Fact]
    public void NicknameWindowSavesAConfirmedName()
    {
        Run("click StartupPage/ChangeNameButton");
        Assert.Equal(GameGlobal.LocalPlayer.PlayerName, TextAt("StartupPage/ChangeName/DisplayName"));
        var words = Program.At("StartupPage/ChangeName/Words").transform;
        // Beyond the count, the Distinct check on the 43 button texts proves that no word repeats.
        Assert.Equal(43, words.childCount);
        Assert.Equal(43, Enumerable.Range(0, 43).Select(i => words.GetChild(i).GetComponentInChildren<Text>().text).Distinct().Count());
        Run("click StartupPage/ChangeName/Random");
        var name = TextAt("StartupPage/ChangeName/DisplayName");
        // InRange is inclusive, so a random name of 2, 3 or 4 characters passes.
        Assert.InRange(name.Length, 2, 4);
        Run("click StartupPage/ChangeName/Confirm");
        Assert.Equal(name, GameGlobal.LocalPlayer.PlayerName);
        Assert.False(Shown("StartupPage/ChangeName"));
    }

    [Fact]
    public void NicknameTakesAtMostFourCharactersAndNeverEmpty()
    {
        // Five Deletes are one more than the four-character limit, so the name ends empty whatever
        // its starting length, and Confirm on an empty name must leave the window open.
        Run("click StartupPage/ChangeNameButton", "click StartupPage/ChangeName/Delete", "click StartupPage/ChangeName/Delete",
            "click StartupPage/ChangeName/Delete", "click StartupPage/ChangeName/Delete", "click StartupPage/ChangeName/Delete", "click StartupPage/ChangeName/Confirm");
        Assert.Equal("", TextAt("StartupPage/ChangeName/DisplayName"));
        Assert.True(Shown("StartupPage/ChangeName"));
        // Five words are clicked, but the expected text joins only the first four, so the fifth
        // click must be refused.
        for (int i = 0; i < 5; i++) Run("click StartupPage/ChangeName/Words/#" + i);
        var words = string.Concat(Enumerable.Range(0, 4).Select(i => TextAt($"StartupPage/ChangeName/Words/#{i}/Text")));
        Assert.Equal(words, TextAt("StartupPage/ChangeName/DisplayName"));
        Run("click StartupPage/ChangeName/Delete", "click StartupPage/ChangeName/Confirm");
        // One Delete removes the last character, so the saved name is the first three characters
        // of the four typed.
        Assert.Equal(words.Substring(0, 3), GameGlobal.LocalPlayer.PlayerName);
    }

    [Fact]
    public void RoomNumberJoinsTheRoomAndCancelCloses()
    {
        Run("peer Zhao create 123456 2", "click StartupPage/EnterRoomButton");
        Type("12");
        Run("click StartupPage/EnterRoom/Cancel");
        Assert.False(Shown("StartupPage/EnterRoom"));
        Run("click StartupPage/EnterRoomButton");
        // Reopening shows an empty number, so Cancel discarded the partly typed "12".
        Assert.Equal("", TextAt("StartupPage/EnterRoom/Number"));
        Type("123456");
        Run("click StartupPage/EnterRoom/Join", "wait 0.3");
        Assert.False(Shown("StartupPage/EnterRoom"));
        Assert.True(Shown("StartupPage/InRoom"));
        Assert.Equal("123456", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void RoomNumberTakesSixDigitsAndRefusesFewer()
    {
        Run("click StartupPage/EnterRoomButton");
        // The seventh digit is dropped, which leaves "123456".
        Type("1234567");
        Assert.Equal("123456", TextAt("StartupPage/EnterRoom/Number"));
        // Back removes one digit, leaving five, and Join with five digits must keep the window
        // open and show the error tip.
        Run("click StartupPage/EnterRoom/Back", "click StartupPage/EnterRoom/Join");
        Assert.Equal("12345", TextAt("StartupPage/EnterRoom/Number"));
        Assert.True(Shown("StartupPage/EnterRoom"));
        Assert.Equal("错误的房间编号！", TextAt("StartupPage/GlobalTip/Text"));
        Assert.True(Shown("StartupPage/GlobalTip"));
    }

    [Fact]
    public void OnlineRoomStartsTheGameWhenAllAreReady()
    {
        JoinRoom("Li", "200001");
        // The title combines the seat count from the peer's create command with the room number.
        Assert.Equal("2人局-200001", TextAt("StartupPage/InRoom/Title"));
        // The creator fills slot Player0 and carries the owner mark; the local player, joining
        // second, takes Player1.
        Assert.Equal("Li", TextAt("StartupPage/InRoom/Players/Player0/PlayerName"));
        Assert.True(Shown("StartupPage/InRoom/Players/Player0/TeamOwner"));
        Assert.Equal(GameGlobal.LocalPlayer.PlayerName, TextAt("StartupPage/InRoom/Players/Player1/PlayerName"));
        Assert.Equal("avatar" + GameGlobal.LocalPlayer.AvatarID, At<Image>("StartupPage/InRoom/Players/Player1/Frame/Avatar").sprite.name);
        Run("peer Li ready", "click StartupPage/InRoom/Buttons/Ready");
        // Only the peer readied here, and its status image turns green.
        Assert.Equal(Color.green, At<Image>("StartupPage/InRoom/Players/Player0/Status").color);
        Run("wait 3", "peer Li load 90");
        // The peer's reported load of 90 appears as a percentage after its name.
        Assert.Equal("Li(90%)", TextAt("StartupPage/InRoom/Players/Player0/PlayerName"));
        Run("wait 3");
        Assert.True(SceneManager.GetSceneByName("Startup") == null);
        // A networked game uses the PUN adapter, while the local game test gets its room from the
        // adapter in the same field.
        Assert.IsType<RemoteAdapterPUN>(At<GameLogic>("GameLogic").RemoteAdapterInstance);
    }

    [Fact]
    public void RoomLeavesByHandAndAfterSixtySecondsButNotWhileTheGameLoads()
    {
        JoinRoom("Qian", "200002");
        Run("click StartupPage/InRoom/Buttons/Leave");
        Assert.False(Shown("StartupPage/InRoom"));
        Assert.Null(PhotonNetwork.CurrentRoom);
        Run("click StartupPage/EnterRoomButton");
        Type("200002");
        // Sixty seconds pass between the two checks (59 s still in the room, 61 s out), so the
        // timeout falls in that window.
        Run("click StartupPage/EnterRoom/Join", "wait 59");
        Assert.True(Shown("StartupPage/InRoom"));
        Run("wait 2");
        Assert.False(Shown("StartupPage/InRoom"));
        Assert.Equal("匹配超时", TextAt("StartupPage/GlobalTip/Text"));
        Assert.Null(PhotonNetwork.CurrentRoom);
        // Readied late in the 60 s, with a peer slow to load.
        Run("click StartupPage/EnterRoomButton");
        Type("200002");
        // Both sides are ready by 55 s and the waits run to 66 s, past the point where the room
        // closed above, yet the game still loads, so the timeout must not fire once the game has
        // begun loading.
        Run("click StartupPage/EnterRoom/Join", "wait 55", "peer Qian ready", "click StartupPage/InRoom/Buttons/Ready", "wait 8", "peer Qian load 90", "wait 3");
        Assert.True(SceneManager.GetSceneByName("Startup") == null);
    }

    [Fact]
    public void WithdrawnReadyNoLongerCounts()
    {
        JoinRoom("Sun", "200003");
        // Sun's ready is left behind when Sun leaves; Zhou never readies, so after 5 s the buttons
        // stay shown and MainGame must not load.
        Run("peer Sun ready", "peer Sun leave", "peer Zhou join 200003", "click StartupPage/InRoom/Buttons/Ready", "wait 5");
        Assert.True(Shown("StartupPage/InRoom/Buttons"));
        Assert.True(SceneManager.GetSceneByName("MainGame") == null);
        // Rejoining after a ready in an earlier room; then a ready player who drops out without withdrawing.
        Run("click StartupPage/InRoom/Buttons/Leave");
        JoinRoom("Wu", "200004");
        // The Ready button shows its unready label again, so the ready state from room 200003 was
        // not carried over.
        Assert.Equal("准备", TextAt("StartupPage/InRoom/Buttons/Ready/Text"));
        // Unlike the leave above, drop removes a peer that is still marked ready, and that stale
        // ready must not start the game either.
        Run("peer Wu ready", "peer Wu drop", "peer Zheng join 200004", "click StartupPage/InRoom/Buttons/Ready", "wait 5");
        Assert.True(SceneManager.GetSceneByName("MainGame") == null);
    }

    [Fact]
    public void LocalGameOpensMainGameWithThePlayerAndAI()
    {
        Run("click StartupPage/LocalGameButton", "click StartupPage/LocalGame/Close");
        Assert.False(Shown("StartupPage/LocalGame"));
        Run("click StartupPage/LocalGameButton", "click StartupPage/LocalGame/Large", "click StartupPage/LocalGame/Hard");
        // Hard is checked in the AI group, and picking Large unchecks Small in the seat group.
        Assert.Equal("radio_checked", At<Image>("StartupPage/LocalGame/Hard").sprite.name);
        Assert.Equal("radio_unchecked", At<Image>("StartupPage/LocalGame/Small").sprite.name);
        Run("click StartupPage/LocalGame/Start");
        // The loading tip appears at once on Start, before any frame has run.
        Assert.StartsWith("加载中(", TextAt("StartupPage/GlobalTip/Text"));
        Run("wait 1");
        var room = At<GameLogic>("GameLogic").RemoteAdapterInstance.GetCurrentRoom();
        var local = GameGlobal.LocalPlayer;
        Assert.Equal(local.SessionID, room.TeamOwner);
        // Large seats four: the local player first, then three AI players numbered from 0.
        Assert.Equal(new[] { local.PlayerName, "普通AI_0", "普通AI_1", "普通AI_2" }, room.Players.Values.Select(p => p.PlayerName));
        Assert.Equal(new[] { 1, 2 }, local.ToolCount);
        Assert.True(SceneManager.GetSceneByName("Startup") == null);
    }

    [Fact]
    public void GlobalTipHidesAfterFiveSeconds()
    {
        GlobalTipScript.Instance().ShowTip("hello");
        Run("wait 4.8");
        Assert.True(Shown("StartupPage/GlobalTip"));
        Run("wait 0.4");
        Assert.False(Shown("StartupPage/GlobalTip"));
    }

    [Fact]
    public void GlobalTipTimeIsClampedToSixtySeconds()
    {
        GlobalTipScript.Instance().ShowTip("long", 100);
        Run("wait 59.8");
        Assert.True(Shown("StartupPage/GlobalTip"));
        Run("wait 0.4");
        Assert.False(Shown("StartupPage/GlobalTip"));
        GlobalTipScript.Instance().ShowTip("none", -1);
        Run("wait 0.1");
        Assert.False(Shown("StartupPage/GlobalTip"));
    }

    [Fact]
    public void GameMenuMutesAndLeavesTheGame()
    {
        // isPlaying is only true after a Play call, so the menu's music was started by the game.
        StartLocalGame();
        Assert.True(At<AudioSource>("GameMenu/Music").isPlaying);
        Run("key Escape");
        Assert.Equal("您确定要离开当前棋局吗？", TextAt("GameMenu/FullScreen/Text"));
        Run("click GameMenu/FullScreen/Cancel", "click GameMenu/Mute", "click GameMenu/GreenHandButton");
        Assert.False(Shown("GameMenu/FullScreen"));
        Assert.Equal("sound_off", At<Image>("GameMenu/Mute").sprite.name);
        Assert.True(At<AudioSource>("GameMenu/Music").mute);
        Assert.True(Shown("GameMenu/GreenHand"));
        Run("click GameMenu/Back", "click GameMenu/FullScreen/Confirm");
        Assert.True(Shown("StartupPage"));
        Assert.True(SceneManager.GetSceneByName("MainGame") == null);
    }

    [Fact]
    public void InventoryShowsAndUsesTools()
    {
        StartLocalGame();
        // These counts match the ToolCount of { 1, 2 } that the local game gives the player.
        Assert.Equal("1", TextAt("Inventory/Tools/#0/Count"));
        Assert.Equal("2", TextAt("Inventory/Tools/#1/Count"));
        Assert.Equal("tool1", At<Image>("Inventory/Tools/#1/Icon").sprite.name);
        Run("click Inventory/Tools/#0");
        Assert.True(At<Button>("Inventory/ToolInfo/Use").interactable);
        // A second click on the same tool closes the info panel rather than reopening it.
        Run("click Inventory/Tools/#0");
        Assert.False(Shown("Inventory/ToolInfo"));
        Run("click Inventory/Tools/#0", "click Inventory/ToolInfo/Use");
        Assert.Equal("0", TextAt("Inventory/Tools/#0/Count"));
        Run("click Inventory/Tools/#0");
        // Once the count reaches zero, the panel still opens but Use is disabled.
        Assert.False(At<Button>("Inventory/ToolInfo/Use").interactable);
    }

    [Fact]
    public void UsingAToolWithNoneLeftFails()
    {
        var logic = StartLocalGame();
        bool result = true;
        logic.UseToolResultHandler += (type, success) => result = success;
        // The handler reports each result; tool 0 starts with one, so the first use succeeds and
        // the second fails without taking the count below zero.
        logic.UseTool(0);
        Assert.True(result);
        logic.UseTool(0);
        Assert.False(result);
        Assert.Equal(0, GameGlobal.LocalPlayer.ToolCount[0]);
    }

    [Fact]
    public void GameTipBackgroundFollowsTheText()
    {
        // MainGame is loaded directly, bypassing the startup flow, so only the GameTip script is
        // exercised.
        SceneManager.LoadScene("MainGame");
        At<GameTipScript>("GameTip").SetText("轮到你了");
        ((RectTransform)Program.At("GameTip/Text").transform).sizeDelta = new Vector2(400, 40);
        // A frame has to run before the background follows the text's new size.
        Run("wait 0.1");
        Assert.Equal("轮到你了", TextAt("GameTip/Text"));
        var size = ((RectTransform)Program.At("GameTip/Background").transform).sizeDelta;
        // The expected background is 300 wider and 36 taller than the text's 400 by 40.
        Assert.Equal((700f, 76f), (size.x, size.y));
    }
}
