/*
 * Shows the local player's tools as icons, with a detail popup for the selected tool. SetValue
 * creates one icon per entry of `LocalPlayer.ToolType` and needs Start to have run first, because
 * it reads LocalPlayer and ResRef set there. Clicking an icon opens ToolInfoUI for that tool type,
 * and clicking the same icon again closes it. Using the tool from the popup calls `GL.UseTool`,
 * and a successful result from GL rewrites every icon from LocalPlayer's arrays.
 */
using UnityEngine;

/// <summary>
/// 玩家仓库图标行为类
/// </summary>
public class InventoryScript : MonoBehaviour
{
    [SerializeField]
    private ToolInfoScript ToolInfoUI;

    [SerializeField]
    private Transform ToolContainer;

    [SerializeField]
    private GameLogic GL;

    [SerializeField]
    private GameObject ToolItemPref;

    PlayerData LocalPlayer;

    StaticResourcesRefScript ResRef;
    // Start is called before the first frame update
    void Start()
    {
        ToolInfoUI.UseToolHandler += OnUseTool;
        LocalPlayer = GameGlobal.LocalPlayer;
        GL.UseToolResultHandler += GL_UseToolResultHandler;

        ResRef = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
    }

    /// <summary>
    /// 主游戏中道具使用结果回调处理，成功则刷新道具数量显示
    /// </summary>
    /// <param name="type"></param>
    /// <param name="success"></param>
    private void GL_UseToolResultHandler(int type, bool success)
    {
        if (success)
        {
            // Icons are matched to array entries by position, relying on SetValue having created
            // them in the same order as ToolType.
            var ts = LocalPlayer.ToolType;
            var tc = LocalPlayer.ToolCount;
            for (int i = 0; i < ToolContainer.childCount; i++)
            {
                ToolContainer.GetChild(i).GetComponent<InventoryItemScript>().SetValue(ts[i], tc[i]);
            }
        }
    }

    public void SetValue()
    {
        var ts = LocalPlayer.ToolType;
        var tc = LocalPlayer.ToolCount;
        for (int i = 0; i < ts.Length; i++)
        {//初始化生成并刷新每个可用道具图标
            var itemscript = Instantiate(ToolItemPref, ToolContainer).GetComponent<InventoryItemScript>();
            itemscript.SetValue(ts[i], tc[i]);
            itemscript.SRR = ResRef;
            itemscript.ClickHandler += Itemscript_ClickHandler;
        }
    }

    //弹出点击的道具解释小窗的道具类型
    private int lasttype = -1;

    /// <summary>
    /// 道具图标被点击事件
    /// </summary>
    /// <param name="type"></param>
    private void Itemscript_ClickHandler(int type)
    {
        //保证点击同一个图标取消小窗显示
        if(lasttype == type)
        {
            // lasttype -1 means no popup is open, so the next click on any icon opens it.
            lasttype = -1;
            ToolInfoUI.gameObject.SetActive(false);
            return;
        }
        lasttype = type;
        var ts = LocalPlayer.ToolType;
        var tc = LocalPlayer.ToolCount;
        int idx;
        // Linear search for the array slot holding this tool type, used to read its count.
        for (idx = 0; idx < ts.Length; idx++)
        {
            if (ts[idx] == type)
                break;
        }
        // Passes whether the player still holds at least one of this tool.
        ToolInfoUI.SetValue(type, tc[idx] > 0);
        ToolInfoUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// 点击使用道具按钮事件
    /// </summary>
    /// <param name="type"></param>
    private void OnUseTool(int type)
    {
        GL.UseTool(type);
        ToolInfoUI.gameObject.SetActive(false);
        // Clearing lasttype lets the next click on the same icon reopen the popup.
        lasttype = -1;
    }

    /// <summary>
    /// 隐藏道具说明小窗
    /// </summary>
    public void HideToolInfo()
    {
        ToolInfoUI.gameObject.SetActive(false);
        lasttype = -1;
    }
}
