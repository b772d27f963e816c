using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主游戏中行动按钮上方的提示框行为类
/// </summary>
public class GameTipScript : MonoBehaviour
{
    [SerializeField]
    private Text GameTipText;

    [SerializeField]
    private Image ImageBG;

    private RectTransform TransformBG;

    private RectTransform TransformText;

    // Start is called before the first frame update
    void Start()
    {
        TransformBG = ImageBG.gameObject.GetComponent<RectTransform>();
        TransformText = GameTipText.gameObject.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {//自动调整背景宽度与文本宽度
        // Runs every frame so the background follows the text width as the content changes.
        Vector2 v = TransformText.rect.size;
        // Example: text 400 wide gives a background 700 wide, 300 of padding in total, with height
        // fixed at 76.
        v.x += 300;
        v.y = 76;
        TransformBG.sizeDelta = v;
    }

    /// <summary>
    /// 刷新显示内容
    /// </summary>
    /// <param name="text"></param>
    public void SetText(string text)
    {
        GameTipText.text = text;
    }
}
