/// <summary>
/// 玩家数据
/// </summary>
public class PlayerData
{
    public string SessionID;

    public string PlayerName;

    public int AvatarID;

    //持有的道具类型及对应数量
    public int[] ToolType;

    /// <summary>
    /// Parallel to ToolType: ToolCount[i] counts tools of type ToolType[i].
    /// </summary>
    public int[] ToolCount;
}
