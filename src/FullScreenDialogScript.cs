using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 进入游戏菜单后的全屏小窗口行为类
/// </summary>
public class FullScreenDialogScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayText;

    /// <summary>
    /// True for the confirm button, false for cancel.
    /// </summary>
    public delegate void ButtonClickHandler(bool isConfirm);
    public event ButtonClickHandler OnButtonClick;

    /// <summary>
    /// 小窗显示的问题文字
    /// </summary>
    /// <param name="message"></param>
    public void ShowMessage(string message)
    {
        DisplayText.text = message;
    }

    /// <summary>
    /// 确认/取消按钮事件
    /// </summary>
    /// <param name="isConfirm"></param>
    public void ClickButton(bool isConfirm)
    {
        // The dialog does not close itself; the subscriber decides whether to hide it.
        OnButtonClick?.Invoke(isConfirm);
    }
}
