using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 全局单例的长文本提示窗口行为类
/// </summary>
public class GlobalTipScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayText;

    float ShowTimeLeft;

    static GlobalTipScript GT;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The object hides itself once the timer reaches zero, so HideTip only needs to zero the
        // timer.
        if (ShowTimeLeft > 0)
        {
            ShowTimeLeft -= Time.deltaTime;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 显示并可计时隐藏窗口
    /// </summary>
    /// <param name="text">显示的文本</param>
    /// <param name="time">显示时长</param>
    public void ShowTip(string text, float time = 5.0f)
    {
        DisplayText.text = text;
        // Negative durations become 0, which hides on the next frame; anything over 60 becomes 60
        // seconds.
        ShowTimeLeft = Mathf.Clamp(time, 0, 60.0f);//最多1分钟
        gameObject.SetActive(true);
    }

    public void HideTip()
    {
        ShowTimeLeft = 0;
    }

    /// <summary>
    /// 按路径单例找到窗口对象
    /// </summary>
    /// <returns></returns>
    public static GlobalTipScript Instance()
    {
        if(GT == null)
        {
            // Found by name under the StartupPage object; the result is cached, so the lookup runs
            // only on the first call.
            GT = GameObject.Find("StartupPage").transform.Find("GlobalTip").GetComponent<GlobalTipScript>();
        }
        return GT;
    }
}
