using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 输入房间号进入联机局窗口行为类
/// </summary>
public class EnterRoomScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayNumber;

    //当前已输入的房间号字符串
    private string RoomID = "";

    private int InputIndex = 0;

    public delegate void OnJoinRoomHandler(string roomid);
    /// <summary>
    /// 加入联机房间事件
    /// </summary>
    public event OnJoinRoomHandler OnJoinRoom;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// 0~9数字按钮事件
    /// </summary>
    /// <param name="number"></param>
    public void OnEnterNumber(int number)
    {
        // The room number is capped at six digits; extra presses are ignored.
        if (InputIndex >= 6) return;//最多输入6位数的房号
        RoomID += number.ToString();
        DisplayNumber.text = RoomID;
        ++InputIndex;
    }

    /// <summary>
    /// 退格按钮事件
    /// </summary>
    public void OnBackSpace()
    {
        if (InputIndex == 0) return;
        InputIndex--;
        RoomID = RoomID.Substring(0, InputIndex);
        DisplayNumber.text = RoomID;
    }

    /// <summary>
    /// Runs on every activation, so reopening the window never shows a stale partial number.
    /// </summary>
    private void OnEnable()
    {
        //每次显示窗口都重新初始化清空已输入的房间号
        RoomID = "";
        InputIndex = 0;
        DisplayNumber.text = "";
    }

    /// <summary>
    /// 窗口确认按钮事件
    /// </summary>
    public void OnJoin()
    {
        // Only exactly six digits are accepted; shorter input shows a tip and keeps the window
        // open.
        if (RoomID.Length != 6)
        {
            GlobalTipScript.Instance().ShowTip("错误的房间编号！");
            return;
        }
        OnJoinRoom?.Invoke(RoomID);
        gameObject.SetActive(false);
    }
    /// <summary>
    /// 窗口取消事件
    /// </summary>
    public void Close()
    {
        // Cancel is reported as a null room id, so OnJoinRoom handlers must accept null.
        OnJoinRoom?.Invoke(null);
    }
}
