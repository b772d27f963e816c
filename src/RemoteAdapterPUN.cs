/*
 * Maps the adapter operations onto PhotonNetwork and turns Photon callbacks back into the base
 * class's events. Instance keeps one adapter on a persistent object named RemoteAdapter, created
 * on first use; Awake registers it for callbacks. Readiness and load progress travel as raised
 * events carrying {user id, value}, sent to all players including the sender, and OnEvent decodes
 * them. Local and remote joins and leaves all raise join or left with the Photon user id, which
 * Login sets to the session id.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// 基于Photon PUN的联机适配器
/// </summary>
public class RemoteAdapterPUN : RemoteAdapter, IMatchmakingCallbacks, IInRoomCallbacks, IOnEventCallback
{
    /// <summary>
    /// 确认/取消准备的事件码，内容为{sessionid, confirm}
    /// </summary>
    public const byte ConfirmEventCode = 1;

    /// <summary>
    /// 加载进度的事件码，内容为{sessionid, percentage}
    /// </summary>
    public const byte LoadProgressEventCode = 2;

    /// <summary>
    /// 玩家属性中的头像键
    /// </summary>
    public const string AvatarKey = "AvatarID";

    /// <summary>
    /// 获取常驻RemoteAdapter对象上唯一的联机适配器
    /// </summary>
    /// <returns></returns>
    public static RemoteAdapterPUN Instance()
    {
        var go = GameObject.Find("RemoteAdapter");
        if (go == null)
        {
            go = new GameObject("RemoteAdapter");
            // Surviving scene loads lets the same adapter and its room carry over from Startup
            // into MainGame.
            DontDestroyOnLoad(go);
        }
        var r = go.GetComponent<RemoteAdapterPUN>();
        if (r == null)
            r = go.AddComponent<RemoteAdapterPUN>();
        return r;
    }

    private void Awake()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    public override void Login(string sessionid)
    {
        // The user id set here becomes every player's session id in events and in GetCurrentRoom,
        // so Login must run before any join or send.
        PhotonNetwork.AuthValues = new AuthenticationValues(sessionid);
        PhotonNetwork.NickName = GameGlobal.LocalPlayer.PlayerName;
        PhotonNetwork.SetPlayerCustomProperties(new Hashtable { { AvatarKey, GameGlobal.LocalPlayer.AvatarID } });
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void JoinRoom(string roomid)
    {
        PhotonNetwork.JoinRoom(roomid);
    }

    public override Room GetCurrentRoom()
    {
        var pr = PhotonNetwork.CurrentRoom;
        // Each call builds a fresh snapshot; editing it doesn't change the Photon room. IsPrivate
        // is the inverse of the room's visibility.
        var r = new Room { Capacity = pr.MaxPlayers, IsPrivate = !pr.IsVisible, RoomID = pr.Name };
        foreach (var p in pr.Players.Values)
        {
            r.Players.Add(p.UserId, new PlayerData { SessionID = p.UserId, PlayerName = p.NickName, AvatarID = (int)p.CustomProperties[AvatarKey] });
            // The owner is the player whose actor number equals the room's master client id.
            if (p.ActorNumber == pr.MasterClientId)
                r.TeamOwner = p.UserId;
        }
        return r;
    }

    public override void SetConfirmToPlay(bool confirm)
    {
        SendToAll(ConfirmEventCode, confirm);
    }

    public override void ReportLoading(int percentage)
    {
        SendToAll(LoadProgressEventCode, percentage);
    }

    /// <summary>
    /// 发给全体玩家，包括自己：本地界面也只从事件得知自己的准备和进度
    /// </summary>
    private void SendToAll(byte code, object value)
    {
        PhotonNetwork.RaiseEvent(code, new object[] { PhotonNetwork.AuthValues.UserId, value }, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
    }

    public override void LeaveRoom()
    {
        PhotonNetwork.LeaveRoom();
    }

    public override void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void OnJoinedRoom()
    {
        RaisePlayerJoin(PhotonNetwork.AuthValues.UserId);
    }

    public void OnLeftRoom()
    {
        RaisePlayerLeft(PhotonNetwork.AuthValues.UserId);
    }

    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        RaisePlayerJoin(newPlayer.UserId);
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        RaisePlayerLeft(otherPlayer.UserId);
    }

    public void OnEvent(EventData photonEvent)
    {
        // The payload must match SendToAll's {user id, value} layout; other event codes are
        // ignored.
        var data = (object[])photonEvent.CustomData;
        if (photonEvent.Code == ConfirmEventCode)
            RaisePlayerConfirm((string)data[0], (bool)data[1]);
        else if (photonEvent.Code == LoadProgressEventCode)
            RaisePlayerLoadProgress((string)data[0], (int)data[1]);
    }
}
