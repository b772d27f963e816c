using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 玩家仓库道具图标行为类
/// </summary>
public class InventoryItemScript : MonoBehaviour
{
    [SerializeField]
    private Image ToolImage;

    [SerializeField]
    private Text ToolCountText;

    public StaticResourcesRefScript SRR;

    public int ToolType;

    public int ToolCount;

    public delegate void OnClickTool(int type);
    /// <summary>
    /// 道具图标被点击事件
    /// </summary>
    public event OnClickTool ClickHandler;

    // Start is called before the first frame update
    void Start()
    {
        // SRR must be assigned before Start runs, as InventoryScript.SetValue does just after
        // instantiating.
        ToolCountText.text = ToolCount.ToString();
        ToolImage.sprite = SRR.ToolSprites[ToolType];
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Only the count text refreshes here; the sprite is set once in Start from ToolType.
    /// </summary>
    public void SetValue(int tooltype, int toolcount)
    {
        ToolCount = toolcount;
        ToolType = tooltype;
        ToolCountText.text = ToolCount.ToString();
    }
    public void OnClick()
    {
        // Reports the tool type, not the slot, so listeners must find the slot themselves.
        ClickHandler?.Invoke(ToolType);
    }
}
