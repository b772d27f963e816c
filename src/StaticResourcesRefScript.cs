using UnityEngine;

/// <summary>
/// 场景内的静态资源引用库
/// </summary>
public class StaticResourcesRefScript : MonoBehaviour
{
    //玩家头像，按AvatarID索引
    public Sprite[] AvatarSprites;

    //道具图标，按道具类型索引
    public Sprite[] ToolSprites;
}
