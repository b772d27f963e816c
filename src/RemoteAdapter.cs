/*
 * Defines the room model and the four room events shared by the network and single-player
 * adapters, plus the abstract operations both implement. Subclasses report what happens only
 * through the protected Raise methods, which invoke an event only when it has subscribers.
 * Room.Players is keyed by session id, and TeamOwner holds the owner's session id.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 联机适配器基类，联机(PUN)与单机模拟适配器共用
/// </summary>
public abstract class RemoteAdapter : MonoBehaviour
{
    /// <summary>
    /// 房间数据
    /// </summary>
    public class Room
    {
        //房间成员，按SessionID索引
        public Dictionary<string, PlayerData> Players = new Dictionary<string, PlayerData>();

        //房主SessionID
        public string TeamOwner;

        public int Capacity;

        public bool IsPrivate;

        public string RoomID;
    }

    public delegate void PlayerJoinHandler(string sessionid);
    /// <summary>
    /// 玩家进入房间事件
    /// </summary>
    public event PlayerJoinHandler OnPlayerJoin;

    public delegate void PlayerLeftHandler(string sessionid);
    /// <summary>
    /// 玩家退出房间事件
    /// </summary>
    public event PlayerLeftHandler OnPlayerLeft;

    public delegate void PlayerConfirmHandler(string sessionid, bool confirm);
    /// <summary>
    /// 玩家确认/取消准备事件
    /// </summary>
    public event PlayerConfirmHandler OnPlayerConfirm;

    public delegate void PlayerLoadProgressHandler(string sessionid, int percentage);
    /// <summary>
    /// 玩家加载主游戏进度事件
    /// </summary>
    public event PlayerLoadProgressHandler OnPlayerLoadProgress;

    protected void RaisePlayerJoin(string sessionid)
    {
        OnPlayerJoin?.Invoke(sessionid);
    }

    protected void RaisePlayerLeft(string sessionid)
    {
        OnPlayerLeft?.Invoke(sessionid);
    }

    protected void RaisePlayerConfirm(string sessionid, bool confirm)
    {
        OnPlayerConfirm?.Invoke(sessionid, confirm);
    }

    protected void RaisePlayerLoadProgress(string sessionid, int percentage)
    {
        OnPlayerLoadProgress?.Invoke(sessionid, percentage);
    }

    /// <summary>
    /// The session id given here identifies the local player in later join, confirm and progress
    /// events.
    /// </summary>
    public abstract void Login(string sessionid);

    public abstract void JoinRoom(string roomid);

    /// <summary>
    /// The local adapter gives null here before JoinRoom and after LeaveRoom.
    /// </summary>
    public abstract Room GetCurrentRoom();

    /// <summary>
    /// 确认/取消准备
    /// </summary>
    public abstract void SetConfirmToPlay(bool confirm);

    /// <summary>
    /// 上报加载主游戏进度%
    /// </summary>
    public abstract void ReportLoading(int percentage);

    public abstract void LeaveRoom();

    public abstract void Disconnect();
}
