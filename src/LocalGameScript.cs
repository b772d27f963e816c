/*
 * Configures and starts a single-player match against AI opponents. Awake attaches a fresh
 * RemoteAdapterLocal to a persistent RemoteAdapter object, replacing any old one. The radio
 * handlers record difficulty and match size. StartLocalGame writes these choices to GameGlobal,
 * steps the adapter through login, room creation, join, ready and confirm, and then starts a
 * coroutine that loads MainGame additively while showing progress. When loading completes,
 * FinishLoadMainGame fills the room with the local player and AI players, hands the adapter to
 * GameLogic, unloads Startup and makes MainGame active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 进入单机游戏设置窗口行为类
/// </summary>
public class LocalGameScript : MonoBehaviour
{

    /// <summary>
    /// Sprites swapped onto the radio images to show which of each pair of options is selected.
    /// </summary>
    [SerializeField]
    private Sprite RatioChecked;

    [SerializeField]
    private Sprite RatioUncheck;

    [SerializeField]
    private Image SimpleRatio;

    [SerializeField]
    private Image HardRatio;

    [SerializeField]
    private Image SmallRatio;

    [SerializeField]
    private Image LargeRatio;

    //本地模拟的联机适配器
    private RemoteAdapterLocal remote;

    //默认难度简单
    private bool IsSimple = true;

    //默认小局
    private bool IsSmall = true;

    public delegate void StartLocalGameHandler();
    public delegate void PageClose();

    /// <summary>
    /// 开始单机游戏事件
    /// </summary>
    public event StartLocalGameHandler OnStartLocalGame;

    /// <summary>
    /// 关闭窗口事件
    /// </summary>
    public event PageClose OnPageClose;

    private void Awake()
    {
        //获取或创建适配器对象，挂载新的本地模拟适配器
        var go = GameObject.Find("RemoteAdapter");
        if (go == null)
        {
            go = new GameObject("RemoteAdapter");
            // Kept across scene loads so the adapter survives when the Startup scene is unloaded.
            DontDestroyOnLoad(go);
        }
        else
        {
            // Any existing local adapter is destroyed so the AddComponent below gives a new one.
            var r = go.GetComponent<RemoteAdapterLocal>();
            if (r != null)
                Destroy(r);
        }
        remote = go.AddComponent<RemoteAdapterLocal>();
    }

    /// <summary>
    /// 开始游戏按钮事件
    /// </summary>
    public void StartLocalGame()
    {
        GameGlobal.IsSimple = IsSimple;
        GameGlobal.PlayWithAI = true;
        // A small match is two seats, a large one four.
        GameGlobal.PlayerCount = IsSmall ? 2 : 4;

        //模拟登录
        remote.Login(GameGlobal.LocalPlayer.SessionID);

        //模拟创建房间
        remote.CreateRoom(GameGlobal.PlayerCount);

        //模拟加入房间
        remote.JoinRoom("1234");

        //模拟房间就绪
        remote.SetRoomReady("1234");

        //模拟确认准备
        remote.SetConfirmToPlay(true);
        // The string must match the coroutine method's name exactly.
        StartCoroutine("LoadMainGame");
    }

    /// <summary>
    /// 选择简易AI事件
    /// </summary>
    /// <param name="simple"></param>
    public void ChooseSimple(bool simple)
    {
        if (simple)
        {
            SimpleRatio.sprite = RatioChecked;
            HardRatio.sprite = RatioUncheck;
        }
        else
        {
            SimpleRatio.sprite = RatioUncheck;
            HardRatio.sprite = RatioChecked;
        }
        IsSimple = simple;
    }

    /// <summary>
    /// 选择小局（2人）事件
    /// </summary>
    /// <param name="small"></param>
    public void ChooseSmall (bool small)
    {
        if (small)
        {
            SmallRatio.sprite = RatioChecked;
            LargeRatio.sprite = RatioUncheck;
        }
        else
        {
            SmallRatio.sprite = RatioUncheck;
            LargeRatio.sprite = RatioChecked;
        }
        IsSmall = small;
    }

    /// <summary>
    /// 关闭菜单事件
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        OnPageClose?.Invoke();
    }

    /// <summary>
    /// 加载主游戏场景
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadMainGame()
    {
        // Activation is not held back here, so the scene activates as soon as it has loaded.
        var loading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainGame", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        loading.completed += FinishLoadMainGame;
        while (true)
        {
            // Unity's progress reaches 0.9 once loading is done, so this shows 100%; before that,
            // a progress of 0.45 shows "加载中(45%)". The 60-second duration keeps the tip visible
            // during loading.
            if (loading.progress >= 0.9f)
            {
                GlobalTipScript.Instance().ShowTip(string.Format("加载中({0:d}%)", 100), 60.0f);
                break;
            }
            else GlobalTipScript.Instance().ShowTip(string.Format("加载中({0:d}%)", (int)(loading.progress * 100)), 60.0f);
            yield return null;
        }
    }

    /// <summary>
    /// 场景加载完毕后切场景
    /// </summary>
    /// <param name="obj"></param>
    private void FinishLoadMainGame(AsyncOperation obj)
    {
        //上报加载进度完成
        remote.ReportLoading(100);

        //填充房间内的玩家
        var r = remote.GetCurrentRoom();
        var local = GameGlobal.LocalPlayer;
        // The local player's tool arrays are replaced with fixed ones, index-aligned: tool 0 with
        // count 1, tool 1 with count 2.
        local.ToolType = new int[] { 0, 1 }; //单机模式使用默认道具类型和数量
        local.ToolCount = new int[] { 1, 2 };
        r.Players.Add(local.SessionID, local);
        r.TeamOwner = local.SessionID;
        // Adds PlayerCount - 1 AI players; for four seats that is AI_0, AI_1 and AI_2.
        for (int i = 0; i < GameGlobal.PlayerCount - 1; i++)
        {
            var sessionid = "AI_" + i;
            //创建AI玩家
            r.Players.Add(sessionid, new PlayerData { AvatarID = Random.Range(0, 7), PlayerName = (IsSimple?"简单AI_":"普通AI_") + i, SessionID = sessionid });
        }
        // GameLogic in the newly loaded scene receives the local adapter as its remote interface.
        GameObject.Find("GameLogic").GetComponent<GameLogic>().RemoteAdapterInstance = remote;
        Debug.Log("Local FinishLoadMainGame");

        //加载场景完成卸载主菜单
        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Startup"));
        // MainGame is made active right away, without waiting for the unload of Startup to finish.
        UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGame"));
    }
}
