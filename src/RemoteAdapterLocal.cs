/// <summary>
/// 单机模式下本地模拟的联机适配器，只有本地一名玩家在线
/// </summary>
public class RemoteAdapterLocal : RemoteAdapter
{
    /// <summary>
    /// Used as the sender of confirm and progress events; it becomes null after Disconnect.
    /// </summary>
    private string SessionID;

    //已创建、尚未加入的房间
    private Room CreatedRoom;

    private Room CurrentRoom;

    public override void Login(string sessionid)
    {
        SessionID = sessionid;
    }

    /// <summary>
    /// 创建指定人数的空房间
    /// </summary>
    /// <param name="capacity"></param>
    public void CreateRoom(int capacity)
    {
        // Must come before JoinRoom, which otherwise finds CreatedRoom null and throws. The new
        // room has no players and no owner.
        CreatedRoom = new Room { Capacity = capacity };
    }

    /// <summary>
    /// 以房号加入已创建的房间，玩家由调用方自行添加
    /// </summary>
    /// <param name="roomid"></param>
    public override void JoinRoom(string roomid)
    {
        CreatedRoom.RoomID = roomid;
        // Both fields now hold the same object, so players the caller adds to GetCurrentRoom()
        // land in this room.
        CurrentRoom = CreatedRoom;
    }

    public void SetRoomReady(string roomid)
    {
        //单机没有其他玩家需要等待，房间随时就绪
    }

    public override Room GetCurrentRoom()
    {
        return CurrentRoom;
    }

    public override void SetConfirmToPlay(bool confirm)
    {
        // The event is raised immediately inside the call, with no round trip, so subscribers
        // react before this method returns.
        RaisePlayerConfirm(SessionID, confirm);
    }

    public override void ReportLoading(int percentage)
    {
        RaisePlayerLoadProgress(SessionID, percentage);
    }

    public override void LeaveRoom()
    {
        CurrentRoom = null;
    }

    public override void Disconnect()
    {
        SessionID = null;
    }
}
