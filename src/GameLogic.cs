/*
 * Runs the main game: it polls each frame until an adapter is handed over, then fills the
 * inventory exactly once. UseTool spends one of the local player's tools and reports success or
 * failure through UseToolResultHandler. OnQuit, hooked to the menu in Start, leaves the room,
 * disconnects and loads Startup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 主游戏逻辑：联机适配器、道具使用与退出棋局
/// </summary>
public class GameLogic : MonoBehaviour
{
    [SerializeField]
    private InventoryScript Inventory;

    [SerializeField]
    private GameMenuScript GameMenu;

    /// <summary>
    /// 游戏开始时由房间或单机窗口交给本场景的适配器
    /// </summary>
    public RemoteAdapter RemoteAdapterInstance;

    //道具栏是否已填充
    private bool InventoryReady;

    public delegate void UseToolResult(int type, bool success);
    /// <summary>
    /// 道具使用结果事件
    /// </summary>
    public event UseToolResult UseToolResultHandler;

    void Start()
    {
        GameMenu.OnQuit += OnQuit;
    }

    void Update()
    {
        //游戏开始后（已获得适配器）填充一次道具栏
        if (!InventoryReady && RemoteAdapterInstance != null)
        {
            InventoryReady = true;
            Inventory.SetValue();
        }
    }

    /// <summary>
    /// 使用一个本地玩家的道具，没有剩余则失败
    /// </summary>
    /// <param name="type"></param>
    public void UseTool(int type)
    {
        var local = GameGlobal.LocalPlayer;
        int idx = System.Array.IndexOf(local.ToolType, type);
        // An unheld type gives index -1 and fails, as does a zero count; for example, with
        // ToolType {3} and ToolCount {0}, UseTool(3) fails and nothing is decremented.
        bool success = idx >= 0 && local.ToolCount[idx] > 0;
        if (success)
            local.ToolCount[idx]--;
        UseToolResultHandler?.Invoke(type, success);
    }

    /// <summary>
    /// 确认离开棋局：退出房间、断开连接并回到主菜单
    /// </summary>
    private void OnQuit()
    {
        RemoteAdapterInstance.LeaveRoom();
        RemoteAdapterInstance.Disconnect();
        SceneManager.LoadScene("Startup");
    }
}
