/*
 * Drives the main menu: it saves a confirmed name into GameGlobal.LocalPlayer and turns a typed
 * room number into a login and join on the PUN adapter. Awake subscribes to the three panels and
 * to the adapter's join event; OnDestroy removes only the adapter subscription, since the adapter
 * outlives the scene. The room window opens only when a join event carries the local session id.
 */
using UnityEngine;

/// <summary>
/// 主菜单页面：昵称、输入房号进入联机房间
/// </summary>
public class StartupPageScript : MonoBehaviour
{
    [SerializeField]
    private ChangeNameScript ChangeName;

    [SerializeField]
    private EnterRoomScript EnterRoom;

    [SerializeField]
    private InRoomScript InRoom;

    private RemoteAdapterPUN remote;

    private void Awake()
    {
        ChangeName.OnSaveNewName += OnSaveNewName;
        EnterRoom.OnJoinRoom += OnJoinRoom;
        InRoom.OnRoomClose += OnRoomClose;
        remote = RemoteAdapterPUN.Instance();
        remote.OnPlayerJoin += OnPlayerJoin;
    }

    private void OnDestroy()
    {
        remote.OnPlayerJoin -= OnPlayerJoin;
    }

    /// <summary>
    /// 昵称按钮事件，以当前昵称打开修改窗口
    /// </summary>
    public void OnChangeName()
    {
        ChangeName.gameObject.SetActive(true);
        ChangeName.SetDisplayName(GameGlobal.LocalPlayer.PlayerName);
    }

    private void OnSaveNewName(string newname)
    {
        GameGlobal.LocalPlayer.PlayerName = newname;
    }

    /// <summary>
    /// 输入房号后登录并加入房间，null为取消
    /// </summary>
    /// <param name="roomid"></param>
    private void OnJoinRoom(string roomid)
    {
        EnterRoom.gameObject.SetActive(false);
        // Null means the dialog was cancelled: the dialog still closes, but nothing is sent.
        if (roomid == null) return;
        remote.Login(GameGlobal.LocalPlayer.SessionID);
        remote.JoinRoom(roomid);
    }

    /// <summary>
    /// 本地玩家进入房间后打开房间窗口
    /// </summary>
    /// <param name="sessionid"></param>
    private void OnPlayerJoin(string sessionid)
    {
        if (sessionid == GameGlobal.LocalPlayer.SessionID)
            InRoom.gameObject.SetActive(true);
    }

    private void OnRoomClose(bool gamestart)
    {
        InRoom.gameObject.SetActive(false);
    }
}
