using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 道具说明小窗行为类
/// </summary>
public class ToolInfoScript : MonoBehaviour
{
    [SerializeField]
    private Image ToolImage;

    [SerializeField]
    private Button UseButton;

    //当前显示的道具类型
    private int ToolType;

    public delegate void UseTool(int type);
    /// <summary>
    /// 使用道具按钮事件
    /// </summary>
    public event UseTool UseToolHandler;

    /// <summary>
    /// 显示道具图标，有剩余才可使用
    /// </summary>
    /// <param name="type"></param>
    /// <param name="canuse"></param>
    public void SetValue(int type, bool canuse)
    {
        ToolType = type;
        ToolImage.sprite = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>().ToolSprites[type];
        UseButton.interactable = canuse;
    }

    /// <summary>
    /// 使用按钮事件
    /// </summary>
    public void OnUse()
    {
        UseToolHandler?.Invoke(ToolType);
    }
}
