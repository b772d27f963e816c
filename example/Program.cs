// The start: plays Unity's part. Loads Startup, then runs one command a line from standard input:
// click PATH, key KEY, wait SECONDS, show, peer NAME create ROOMID SEATS | join ROOMID | ready | load PERCENT | leave | drop.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each command ends by advancing simulated time through UnityHost.Frame, so the game's Update
/// methods run between commands, including the handler that delivers queued Photon callbacks.
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds per simulated frame. For example, "wait 1" runs Round(1 / 0.1) = 10 frames, while
    /// "wait 0.04" rounds to 0 frames and runs none.
    /// </summary>
    public const float FrameTime = 0.1f;

    //其他玩家的客户端
    static readonly Dictionary<string, LoadBalancingClient> peers = new Dictionary<string, LoadBalancingClient>();

    public static void Main()
    {
        // Scenes must be registered and Startup loaded before the first command, because every
        // path lookup searches the loaded scenes.
        Start();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // A bad command, such as one with a missing argument or an unparsable number, is
            // printed as an error and the loop moves on to the next line.
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
    }

    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("Startup");
    }

    /// <summary>
    /// Roots come from every loaded scene in scene index order, so At takes the first root with a
    /// matching name across all scenes.
    /// </summary>
    static IEnumerable<GameObject> Roots() => Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects());

    // An object by its path of names from a scene root, joined by '/'; "#i" is the child at index i,
    // as show prints it among siblings of the same name.
    public static GameObject At(string path)
    {
        var parts = path.Split('/');
        // If no root matches, t stays null and every later part keeps it null, so At returns null
        // instead of a partial match.
        var t = Roots().FirstOrDefault(g => g.name == parts[0])?.transform;
        foreach (var p in parts.Skip(1))
            t = t == null ? null : p.StartsWith('#') ? t.GetChild(int.Parse(p.Substring(1))) : t.Find(p);
        return t?.gameObject;
    }

    public static void Run(string line)
    {
        // Removing empty entries lets repeated spaces pass, and a blank line does nothing.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        switch (a[0])
        {
            case "click": Click(a[1]); break;
            case "key":
                // Enum.Parse is case-sensitive here, so "key Escape" works while "key escape"
                // throws and is reported as an error.
                UnityHost.Press(Enum.Parse<KeyCode>(a[1]));
                UnityHost.Frame(FrameTime);
                break;
            case "wait":
                for (int i = (int)Math.Round(float.Parse(a[1]) / FrameTime); i > 0; i--) UnityHost.Frame(FrameTime);
                break;
            case "show":
                foreach (var g in Roots()) Show(g, g.name);
                break;
            case "peer": Peer(a); break;
            default: Console.WriteLine("commands: click PATH, key Escape, wait SECONDS, show, peer NAME ..."); break;
        }
    }

    static void Click(string path)
    {
        var g = At(path);
        // Checks run in order: a missing object or Button, then hidden, then disabled. Listeners
        // run only when all three pass, and one frame passes either way.
        var b = g == null ? null : g.GetComponent<Button>();
        if (b == null) Console.WriteLine("no button at " + path);
        else if (!g.activeInHierarchy) Console.WriteLine(path + " is hidden");
        else if (!b.interactable) Console.WriteLine(path + " is disabled");
        else b.onClick.Invoke();
        UnityHost.Frame(FrameTime);
    }

    static void Show(GameObject g, string path)
    {
        // Checking activeSelf at each level skips an inactive object together with everything
        // below it.
        if (!g.activeSelf) return;
        var parts = new List<string>();
        var text = g.GetComponent<Text>();
        if (text != null) parts.Add("\"" + text.text + "\"");
        var image = g.GetComponent<Image>();
        if (image != null) parts.Add("image " + image.sprite?.name + " " + image.color);
        var button = g.GetComponent<Button>();
        if (button != null) parts.Add(button.interactable ? "button" : "button (disabled)");
        var audio = g.GetComponent<AudioSource>();
        if (audio != null) parts.Add((audio.isPlaying ? "playing" : "stopped") + (audio.mute ? ", muted" : ""));
        if (parts.Count > 0) Console.WriteLine(path + ": " + string.Join(", ", parts));
        for (int i = 0; i < g.transform.childCount; i++)
        {
            var c = g.transform.GetChild(i).gameObject;
            // The count includes inactive siblings, so the printed "#i" is the raw child index
            // that At's GetChild expects, e.g. two "Word" children print as ".../#0" and ".../#1".
            bool twin = Enumerable.Range(0, g.transform.childCount).Count(j => g.transform.GetChild(j).gameObject.name == c.name) > 1;
            Show(c, path + "/" + (twin ? "#" + i : c.name));
        }
    }

    // Another player's client on the Photon stand-in, sending what the game's own clients send.
    static void Peer(string[] a)
    {
        // The first command for a name creates that peer's client, with UserId and NickName set to
        // the name and an avatar from 0 to 6 (the integer Range excludes 7); later commands reuse
        // the same client.
        if (!peers.TryGetValue(a[1], out var c))
        {
            peers[a[1]] = c = new LoadBalancingClient { UserId = a[1], NickName = a[1] };
            c.LocalPlayer.CustomProperties[RemoteAdapterPUN.AvatarKey] = UnityEngine.Random.Range(0, 7);
        }
        switch (a[2])
        {
            case "create": c.OpCreateRoom(a[3], new RoomOptions { MaxPlayers = int.Parse(a[4]), IsVisible = false }); break;
            case "join": c.OpJoinRoom(a[3]); break;
            case "ready": Send(c, RemoteAdapterPUN.ConfirmEventCode, true); break;
            case "load": Send(c, RemoteAdapterPUN.LoadProgressEventCode, int.Parse(a[3])); break;
            case "leave":
                //离开前撤销准备，同InRoomScript.OnClickLeave
                Send(c, RemoteAdapterPUN.ConfirmEventCode, false);
                c.OpLeaveRoom();
                break;
            //掉线：不撤销准备就离开
            case "drop": c.Disconnect(); break;
        }
        // One frame lets the game receive whatever this command queued for it.
        UnityHost.Frame(FrameTime);
    }

    /// <summary>
    /// The payload has the same {user id, value} shape as RemoteAdapterPUN.SendToAll. The game's
    /// OnEvent casts data[1] to bool for readiness and to int for progress.
    /// </summary>
    static void Send(LoadBalancingClient c, byte code, object value) =>
        c.OpRaiseEvent(code, new object[] { c.UserId, value }, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
}
