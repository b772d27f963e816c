using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 进入游戏菜单后的窗口
/// </summary>
public class GameMenuScript : MonoBehaviour
{
    [SerializeField]
    private GameObject FullScreen;

    [SerializeField]
    private Sprite[] SoundSprite;

    [SerializeField]
    private Image MuteButton;

    [SerializeField]
    private AudioSource BackGroundMusic;

    [SerializeField]
    private GameObject GreenHandUI;

    //当前静音状态
    private bool mute = false;

    public delegate void Quit();
    public event Quit OnQuit;

    // Start is called before the first frame update
    void Start()
    {
        var script = FullScreen.GetComponent<FullScreenDialogScript>();
        // The prompt is set once at start, so this dialog is used only for the leave confirmation.
        script.ShowMessage("您确定要离开当前棋局吗？");//小窗显示的问题文字
        script.OnButtonClick += Full_OnButtonClick;

        BackGroundMusic.Play();//开始菜单背景音乐

        
    }

    /// <summary>
    /// 小窗确认/取消按钮的事件
    /// </summary>
    /// <param name="isConfirm"></param>
    private void Full_OnButtonClick(bool isConfirm)
    {
        // Confirm leaves the dialog visible and hands quitting to OnQuit; only cancel hides it.
        if (isConfirm)
        {
            //确认退出
            OnQuit?.Invoke();
        }
        else
        {
            FullScreen.SetActive(false);
        }
    }

    /// <summary>
    /// 用菜单右下角的按钮打开小窗
    /// </summary>
    public void OnGoBack()
    {
        FullScreen.SetActive(true);
    }

    /// <summary>
    /// 静音按钮事件
    /// </summary>
    public void OnMute()
    {
        // SoundSprite must hold at least two sprites: index 0 for sound on, index 1 for muted.
        mute = !mute;
        if (mute)
        {
            //静音
            MuteButton.sprite = SoundSprite[1];
            BackGroundMusic.mute = true;
        }
        else
        {
            //恢复
            MuteButton.sprite = SoundSprite[0];
            BackGroundMusic.mute = false;
        }
    }

    /// <summary>
    /// 游戏玩法指示按钮事件
    /// </summary>
    public void OnGreenHand()
    {
        GreenHandUI.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Escape opens the same leave confirmation as the back button.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            //弹出离开确认小窗
            OnGoBack();
        }
    }

}
