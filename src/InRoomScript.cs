/*
 * Drives the online room lobby: it shows one avatar slot per room member, tracks who has confirmed
 * ready, and starts the match once ready players equal room capacity. Start subscribes to the
 * adapter's join, leave, confirm and load-progress events, and OnDestroy removes them. Starting
 * loads MainGame additively with the Photon message queue paused around scene work, reports 90%
 * locally, then waits until every seat has reported at least 90%. After that it unloads Startup,
 * hands the adapter to GameLogic and reports 100%. Update rotates help tips every five seconds and
 * leaves the room when the 60-second reserve timer, reset on each join and on enable, runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// 进入联机选择进入房间后的动态窗口
/// </summary>
public class InRoomScript : MonoBehaviour
{
    //保存所有房间成员和对应的头像动态元素
    private Dictionary<string, Transform> RemoteAvatarMapping = new Dictionary<string, Transform>(4);

    //记录所有已加载主游戏玩家
    private Dictionary<string, bool> LoadedPlayerMap = new Dictionary<string, bool>(4);

    [SerializeField]
    private Text RoomTitle;

    [SerializeField]
    private Text ReserveTime;

    [SerializeField]
    private Transform PlayerAvatarContainer;

    [SerializeField]
    private GameObject Buttons;

    [SerializeField]
    private Text Tip;

    /// <summary>
    /// Colours applied to each avatar's Status image: ReadyColor for sessions in PlayerReady,
    /// NotReadyColor otherwise.
    /// </summary>
    [SerializeField]
    private Color ReadyColor;

    [SerializeField]
    private Color NotReadyColor;

    //保存所有环境帮助提示文字
    private readonly string[] tips = new string[]
    {
            "*所有玩家都确认后战局将自动开始。",
            "*将标题中的房号告诉你的朋友，邀请他们加入吧。",
    };

    //自动定时显示到tips文本框
    private List<string> DisplayTips = new List<string>();
    /// <summary>
    /// Turned off when loading starts so the fixed start message is not replaced.
    /// </summary>
    private bool EnableAutoTip = true;//是否自动轮换显示提示
    private readonly float TipRefreshTime = 5.0f;//定时更换tips的间隔
    private float TipRefreshTimeLeft;
    /// <summary>
    /// Index into DisplayTips of the tip shown; Update advances it modulo the list length.
    /// </summary>
    private int CurrentDisplayIdx;

    public delegate void RoomCloseHandler(bool gamestart);
    /// <summary>
    /// 退出房间或者游戏开始时触发，gamestart用于直接开始游戏。
    /// </summary>
    public event RoomCloseHandler OnRoomClose;

    private RemoteAdapterPUN remote;
    private StaticResourcesRefScript SRR;
    /// <summary>
    /// OnEnable runs before Start on first activation, when remote is still null, so the first
    /// ResetRoomStatus is left to Start; later activations refresh in OnEnable.
    /// </summary>
    private bool RoomUIDataReady;//保证订阅事件后房间数据已被刷新

    //房间预留时长（秒）
    private const float RoomReserveTime = 60f;
    /// <summary>
    /// Counts down in Update; when it drops below zero the player is taken out of the room.
    /// </summary>
    private float ReserveTimeLeft;

    void Start()
    {
        remote = RemoteAdapterPUN.Instance();
        //订阅玩家入场、出场、确认/取消准备、加载进度事件
        remote.OnPlayerJoin += OnPlayerEnteredRoom;
        remote.OnPlayerLeft += OnPlayerLeftRoom;
        remote.OnPlayerConfirm += OnPlayerConfirm;
        remote.OnPlayerLoadProgress += OnPlayerLoadProgress;

        //获取静态资源库
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
        // Fills the slots for players already in the room before any join event arrives.
        ResetRoomStatus();
        RoomUIDataReady = true;
    }

    /// <summary>
    /// 加载主游戏进度感知事件
    /// </summary>
    /// <param name="sessionid"></param>
    /// <param name="percentage">进度%</param>
    private void OnPlayerLoadProgress(string sessionid, int percentage)
    {
        // Progress for a session with no avatar slot is ignored.
        if (RemoteAvatarMapping.ContainsKey(sessionid))
        {
            var player = remote.GetCurrentRoom().Players[sessionid];

            //名称对应加载进度
            RemoteAvatarMapping[sessionid].Find("PlayerName").GetComponent<Text>().text = string.Format("{0}({1}%)", player.PlayerName, percentage);
            //将他人进度跟踪，90%到100%这10%进度是切场景时已经没有全场共享的进度播报可用
            if (percentage >= 90 && !LoadedPlayerMap.ContainsKey(sessionid))
            {
                // Each session is counted once; LoadMainGame compares this count with room
                // capacity, so a four-seat room waits for four distinct sessions to reach 90%.
                LoadedPlayerMap.Add(sessionid, true);
                Debug.Log(player.PlayerName + " Loaded, count = " + LoadedPlayerMap.Count);
            }
        }
    }

    /// <summary>
    /// Removes the four handlers added in Start so the adapter no longer calls into this object
    /// after it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        remote.OnPlayerJoin -= OnPlayerEnteredRoom;
        remote.OnPlayerLeft -= OnPlayerLeftRoom;
        remote.OnPlayerConfirm -= OnPlayerConfirm;
        remote.OnPlayerLoadProgress -= OnPlayerLoadProgress;
    }

    // Update is called once per frame
    void Update()
    {
        //自动更新tips的定时器
        if (EnableAutoTip)
        {
            // Example with two tips: once the timer passes zero the index moves 0 to 1, the text
            // changes, and the timer restarts at 5 seconds.
            if (TipRefreshTimeLeft < 0 && DisplayTips.Count > 0)
            {
                CurrentDisplayIdx = (CurrentDisplayIdx + 1) % DisplayTips.Count;
                Tip.text = DisplayTips[CurrentDisplayIdx];
                TipRefreshTimeLeft = TipRefreshTime;
            }
            else TipRefreshTimeLeft -= Time.deltaTime;
        }

        //预留房间过久未开启游戏自动退出房间功能
        if (ReserveTimeLeft < 0)
        {
            // Timeout path: OnClickLeave withdraws readiness, leaves, disconnects, hides this
            // window and raises OnRoomClose(false).
            GlobalTipScript.Instance().ShowTip("匹配超时");
            OnClickLeave();
        }
        else
        {
            ReserveTimeLeft -= Time.deltaTime;
            // The cast truncates, so 59.7 seconds left shows as "(59)".
            ReserveTime.text = string.Format("({0:d})", (int)ReserveTimeLeft);
        }
    }

    //进入窗口
    private void OnEnable()
    {
        //新房间不沿用上一个房间的准备
        PlayerReady.Clear();
        // Child 0 of Buttons is the Ready button; its label is reset because a new room starts
        // unready.
        Buttons.transform.GetChild(0).GetComponentInChildren<Text>().text = "准备";
        if (RoomUIDataReady)//窗口非首次进入
            ResetRoomStatus();
        // Each opening of the window starts a full 60-second reserve period.
        ReserveTimeLeft = RoomReserveTime;
    }

    /// <summary>
    /// 开始游戏，包含加载下一个场景的协程函数
    /// </summary>
    private void StartGame()
    {
        GameGlobal.PlayWithAI = false;
        // Disables every lobby button so Ready or Leave cannot be pressed while the scene changes.
        for (int i = 0; i < Buttons.transform.childCount; i++)
        {
            Buttons.transform.GetChild(i).GetComponent<Button>().interactable = false;
        }
        // Disabling the component stops Update, and with it tip rotation and the reserve timeout,
        // but the coroutine and the event handlers keep running.
        StartCoroutine(LoadMainGame());
        //停止预留计时，加载中不再超时退出；协程和事件照常
        enabled = false;
    }

    /// <summary>
    /// 场景加载结束，上报进度至90%
    /// </summary>
    /// <param name="obj"></param>
    private void FinishLoadMainGame(AsyncOperation obj)
    {
        //恢复消息队列处理
        PhotonNetwork.IsMessageQueueRunning = true;
        // Runs as the completed callback of the scene load, so a 90% report is sent again once the
        // load operation finishes.
        remote.ReportLoading(90);
        Debug.Log("Remote FinishLoadMainGame");
    }

    /// <summary>
    /// 加载场景协程
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadMainGame()
    {
        Debug.Log("Remote LoadMainGame");
        EnableAutoTip = false;
        Tip.text = "全员已准备，游戏即将开始。";
        // Switches off the object named EventSystem, so no UI input is handled during the
        // transition.
        GameObject.Find("EventSystem").SetActive(false);

        //正式开始游戏，暂停消息队列处理
        PhotonNetwork.IsMessageQueueRunning = false;
        // Leaves the start message on screen for two seconds before loading begins.
        yield return new WaitForSeconds(2.0f);

        //开始异步跳转场景
        var loading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainGame", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        // With activation held back, Unity stops load progress at 0.9 until allowSceneActivation
        // is set to true.
        loading.allowSceneActivation = false;
        // Subscribes FinishLoadMainGame to run when the load operation completes.
        loading.completed += FinishLoadMainGame;

        //场景异步加载至90%进入等待，之后再激活场景
        while (loading.progress < 0.9f)
        {
            // Waits one frame per check until the scene data is loaded up to the 0.9 hold point.
            yield return null;
        }
        //开始跳转
        loading.allowSceneActivation = true;

        // Resumes the queue so the local 90% report below, and other players' reports, can flow.
        PhotonNetwork.IsMessageQueueRunning = true;
        //上报本地进度已达90%
        remote.ReportLoading(90);

        //完成加载场景
        yield return new WaitUntil(() => loading.isDone);

        //监听所有玩家加载成功后即可销毁主菜单场景
        while (true)
        {
            // Polls every 0.5 seconds until every seat has a LoadedPlayerMap entry, then tears
            // down the menu scene once.
            if (LoadedPlayerMap.Count == remote.GetCurrentRoom().Capacity)
            {
                //保证最后一次进度播报能送达
                yield return new WaitForSeconds(2.0f);

                //暂停消息队列处理
                PhotonNetwork.IsMessageQueueRunning = false;

                //卸载主菜单
                loading = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Startup"));
                // Runs after Startup is unloaded: it resumes the queue, gives the adapter to
                // GameLogic and reports 100%.
                loading.completed += e =>
                {
                    //恢复消息队列处理
                    PhotonNetwork.IsMessageQueueRunning = true;
                    GameObject.Find("GameLogic").GetComponent<GameLogic>().RemoteAdapterInstance = remote;
                    //销毁完毕，直接报100%
                    remote.ReportLoading(100);
                };
                // MainGame becomes the active scene at once, while the unload of Startup is still
                // in progress.
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGame"));
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// 准备按钮事件
    /// </summary>
    public void OnClickReady()
    {
        remote.SetConfirmToPlay(true);
        var btntxt = Buttons.transform.GetChild(0).GetComponent<Button>().GetComponentInChildren<Text>();
        btntxt.text = "已准备";
        // The label's parent is the Ready button, so this disables the button itself after
        // confirming.
        btntxt.transform.parent.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// 离开房间按钮事件
    /// </summary>
    public void OnClickLeave()
    {
        // Order matters: readiness is withdrawn and the room left before disconnecting, and
        // listeners learn of the close only after the window is hidden.
        remote.SetConfirmToPlay(false);
        remote.LeaveRoom();
        remote.Disconnect();
        gameObject.SetActive(false);
        OnRoomClose?.Invoke(false);
    }

    /// <summary>
    /// 记录已确认准备的玩家
    /// </summary>
    private readonly Dictionary<string, bool> PlayerReady = new Dictionary<string, bool>(4);

    /// <summary>
    /// 重置房间内所有玩家头像及准备状态
    /// </summary>
    public void ResetRoomStatus()
    {
        // Hides every slot first, so slots left over from players who have gone stay hidden.
        for (int i = 0; i < PlayerAvatarContainer.childCount; i++)
        {
            PlayerAvatarContainer.GetChild(i).gameObject.SetActive(false);
        }
        int idx = 0;
        RemoteAvatarMapping.Clear();
        var r = remote.GetCurrentRoom();
        foreach (var item in r.Players)
        {
            // Slots are handed out in the enumeration order of r.Players, so the container needs
            // at least as many children as the room has players.
            var tr = PlayerAvatarContainer.GetChild(idx++);
            RemoteAvatarMapping.Add(item.Value.SessionID, tr);
            tr.gameObject.SetActive(true);
            tr.Find("TeamOwner").gameObject.SetActive(false);
            if (item.Value.SessionID == r.TeamOwner)
            {
                tr.Find("TeamOwner").gameObject.SetActive(true);
            }
            // AvatarID indexes SRR.AvatarSprites, and the sprite goes on the first grandchild of
            // the slot.
            tr.GetChild(0).GetChild(0).GetComponent<Image>().sprite = SRR.AvatarSprites[item.Value.AvatarID];
            var status = tr.Find("Status").GetComponent<Image>();
            // Readiness survives a refresh because it is read back from PlayerReady, not from the
            // slot.
            if (PlayerReady.ContainsKey(item.Value.SessionID))
                status.color = ReadyColor;
            else status.color = NotReadyColor;
            tr.Find("PlayerName").GetComponent<Text>().text = item.Value.PlayerName;
        }

        //人满才可准备
        if (r.Capacity == r.Players.Count)
        {
            // Ready becomes clickable only when the room is full; in a room that is not full only
            // the label is reset.
            Buttons.transform.GetChild(0).GetComponent<Button>().interactable = true;
        }
        else
        {
            Buttons.transform.GetChild(0).GetComponent<Button>().GetComponentInChildren<Text>().text = "准备";
        }
        // Example: a private four-seat room with ID 123456 shows "4人局-123456"; a public one shows
        // "4人局".
        RoomTitle.text = string.Format("{0}人局{1}", r.Capacity, r.IsPrivate? "-" + r.RoomID : "");

        //刷新屏显提示文本
        DisplayTips.Clear();
        // The invite tip is added only for private rooms, because only those show a room number in
        // the title.
        DisplayTips.Add(tips[0]);
        if (r.IsPrivate)
            DisplayTips.Add(tips[1]);
    }

    /// <summary>
    /// 玩家进入房间事件
    /// </summary>
    /// <param name="sessionid"></param>
    private void OnPlayerEnteredRoom(string sessionid)
    {
        //刷新房间状态
        ResetRoomStatus();

        //人满才可准备
        var r = remote.GetCurrentRoom();
        // ResetRoomStatus already enables Ready when the room is full; this repeats that check
        // after the refresh.
        if (r.Capacity == r.Players.Count)
        {
            Buttons.transform.GetChild(0).GetComponent<Button>().interactable = true;
        }

        //重新计时预留
        ReserveTimeLeft = RoomReserveTime;
    }

    /// <summary>
    /// 玩家退出房间事件
    /// </summary>
    /// <param name="sessionid"></param>
    public void OnPlayerLeftRoom(string sessionid)
    {
        // For another player leaving, the slot is hidden and the local player's readiness is
        // withdrawn and shown as not ready, so everyone must confirm again once the room refills.
        if (sessionid != GameGlobal.LocalPlayer.SessionID)//非本地玩家
        {
            RemoteAvatarMapping[sessionid].gameObject.SetActive(false);
            remote.SetConfirmToPlay(false);
            var btn = Buttons.transform.GetChild(0);
            btn.GetComponent<Button>().interactable = false;
            btn.GetComponentInChildren<Text>().text = "准备";
            RemoteAvatarMapping[GameGlobal.LocalPlayer.SessionID].Find("Status").GetComponent<Image>().color = NotReadyColor;
            RemoteAvatarMapping.Remove(sessionid);
            PlayerReady.Remove(sessionid);//离开的玩家不再计入准备
        }
        else//本地玩家退出
        {
            // The local player's own departure just clears its ready entry and tells listeners the
            // room closed without starting a game.
            if (PlayerReady.ContainsKey(sessionid))
                PlayerReady.Remove(sessionid);
            GlobalTipScript.Instance().ShowTip("已退出房间。");
            OnRoomClose?.Invoke(false);
        }
    }

    /// <summary>
    /// 房间内玩家确认开始准备事件
    /// </summary>
    /// <param name="sessionid"></param>
    /// <param name="confirm"></param>
    private void OnPlayerConfirm(string sessionid, bool confirm)
    {
        if (confirm)
        {
            PlayerReady[sessionid] = true;
            // Assumes the session already has an avatar slot in RemoteAvatarMapping.
            RemoteAvatarMapping[sessionid].Find("Status").GetComponent<Image>().color = ReadyColor;
            // The game starts once the ready count equals capacity; entries are keyed by session,
            // so a repeated confirm is not counted twice, and a withdrawn one is removed below.
            if (PlayerReady.Count == remote.GetCurrentRoom().Capacity)
            {
                StartGame();
            }
        }
        else PlayerReady.Remove(sessionid);//撤销准备的玩家不再计入
    }
}
