/*
 * Holds process-wide game settings and the single local player, built once in the static
 * initializer with a fresh GUID session id, a random name, avatar 0 to 6 and no tools. The name
 * generator runs a partial Fisher–Yates shuffle: swapping each of the first count slots with a
 * random later slot picks count distinct characters.
 */
using UnityEngine;

/// <summary>
/// 全局游戏设置与本地玩家
/// </summary>
public static class GameGlobal
{
    public static bool PlayWithAI;

    public static bool IsSimple;

    public static int PlayerCount;

    //昵称单字语料
    private const string NameWordPool = "安白晨楚丹东飞风歌海寒浩禾鸿华欢佳江锦静菊君兰乐林玲龙梅明墨宁鹏琪秋然瑞珊书松棠天婉溪霞翔逸雨月云竹紫星";

    /// <summary>
    /// 本地玩家，只创建一次；道具仅由单机模式发放
    /// </summary>
    public static readonly PlayerData LocalPlayer = new PlayerData
    {
        SessionID = System.Guid.NewGuid().ToString(),
        PlayerName = GenerateRandomName(),
        AvatarID = Random.Range(0, 7),
        ToolType = new int[0],
        ToolCount = new int[0],
    };

    /// <summary>
    /// 从语料中随机取count个不同的单字，随机排序
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public static string GenerateRandomNameWord(int count)
    {
        var words = NameWordPool.ToCharArray();
        for (int i = 0; i < count; i++)
        {
            int j = Random.Range(i, words.Length);
            var temp = words[i];
            words[i] = words[j];
            words[j] = temp;
        }
        return new string(words, 0, count);
    }

    /// <summary>
    /// 随机生成2~4个字的昵称
    /// </summary>
    /// <returns></returns>
    public static string GenerateRandomName()
    {
        // The integer Range excludes its upper bound, so names have 2, 3 or 4 characters.
        return GenerateRandomNameWord(Random.Range(2, 5));
    }
}
