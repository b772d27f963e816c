/*
 * Lets the player build a nickname of at most four characters, either by tapping buttons that each
 * show one character of a randomly generated word table or by taking a whole random name. Start
 * creates 43 buttons, each bound to its own index, and then fills their labels from a fresh table.
 * OnInputWord appends `WordTable[index]` and OnDeleteWord trims the last character. The methods
 * that change NameWord keep InputIndex equal to its length. OnConfirm raises OnSaveNewName with
 * the displayed text only when the name is non-empty, then hides the window.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 修改玩家昵称窗口行为类
/// </summary>
public class ChangeNameScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayName;

    [SerializeField]
    private Transform WordContainer;

    [SerializeField]
    private GameObject WordButtonPref;

    public string NameWord;

    public string WordTable;

    private int InputIndex = 0;

    public delegate void SaveNewNameHandler(string newname);
    /// <summary>
    /// 保存新昵称事件
    /// </summary>
    public event SaveNewNameHandler OnSaveNewName;

    // Start is called before the first frame update
    void Start()
    {
        //预生成昵称单字按钮，并订阅输入事件
        for (int i = 0; i < 43; i++)
        {
            // Copy the loop variable so each lambda captures its own value; capturing i directly
            // would bind every button to the final value 43.
            var index = i;
            var g = Instantiate(WordButtonPref, WordContainer);
            g.GetComponent<Button>().onClick.AddListener(() => OnInputWord(index));
        }
        // Must run after the buttons exist, because the table length and the labels are taken from
        // WordContainer.childCount.
        OnGenerateNewWord();
    }

    /// <summary>
    /// 词典单字输入事件
    /// </summary>
    /// <param name="index">词典里面的单字索引</param>
    public void OnInputWord(int index)
    {
        // InputIndex goes 0 to 4: after four taps it is 4, so a fifth tap returns here without
        // changing the name.
        if (InputIndex > 3) return;//昵称最多4个字
        InputIndex++;
        NameWord += WordTable[index];//接龙昵称
        UpdateDisplayName();
    }

    /// <summary>
    /// 刷新昵称语料词典
    /// </summary>
    public void OnGenerateNewWord()
    {
        WordTable = GameGlobal.GenerateRandomNameWord(WordContainer.childCount);//生成由随机排序的单字组成的词典散装语料
        for (int i = 0; i < WordContainer.childCount; i++)
        {
            WordContainer.GetChild(i).GetComponentInChildren<Text>().text = WordTable[i].ToString();//一字显示到按钮
        }
    }

    /// <summary>
    /// 随机昵称按钮事件
    /// </summary>
    public void OnGenerateRandomName()
    {
        SetDisplayName(GameGlobal.GenerateRandomName());
        UpdateDisplayName();
    }

    /// <summary>
    /// 设置当前昵称
    /// </summary>
    /// <param name="name"></param>
    public void SetDisplayName(string name)
    {
        NameWord = name;
        // Syncing the counter with the new name lets backspace and the cap act on it; a random
        // name of four or more characters blocks taps until it is shortened below four.
        InputIndex = name.Length;
        UpdateDisplayName();
    }

    /// <summary>
    /// 退格按钮事件
    /// </summary>
    public void OnDeleteWord()
    {
        if (InputIndex == 0) return;
        InputIndex--;
        // Example: NameWord "ab" with InputIndex 2 becomes InputIndex 1 and Substring(0, 1) gives
        // "a".
        NameWord = NameWord.Substring(0, InputIndex);
        UpdateDisplayName();
    }

    /// <summary>
    /// 刷新昵称显示
    /// </summary>
    private void UpdateDisplayName()
    {
        DisplayName.text = NameWord;
    }

    /// <summary>
    /// 昵称输入确认按钮事件
    /// </summary>
    public void OnConfirm()
    {
        if (NameWord.Length == 0) return;
        OnSaveNewName?.Invoke(DisplayName.text);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 昵称输入取消按钮事件
    /// </summary>
    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

}
