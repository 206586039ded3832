/*
 * Defines a menu item that plays a video into its RawImage. Init replaces the base setup and
 * stores the data, rect transform and url itself. It sets the child VideoPlayer's url from the
 * media manager. It then points both the player and the image at a RenderTexture that the item
 * owns and destroys along with itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/**
* Style:
"VideoMenuItem":{
        "SimpleMenuItem_highlight_color":"#FF00FFFF",
        "SimpleMenuItem_background_color": "#C4FFB2FF",
        "SimpleMenuItem_text_color":"#FFFF00FF",
        }

*/

public class VideoMenuItemStyle : SimpleMenuItemStyle
{
    public override string GetRefClassName()
    {
        return "VideoMenuItem";
    }
    public VideoMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
}

public class VideoMenuItemData : SimpleMenuItemData
{
    public override string GetRefClassName()
    {
        return "VideoMenuItem";
    }
    public VideoMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    public static VideoMenuItemData Video = new VideoMenuItemData("video", InfosType.Video, "Référence de la vidéo");
}

public class VideoMenuItem : SimpleMenuItem, IMenu<VideoMenuItemStyle, VideoMenuItemData>
{
    RawImage img;
    VideoPlayer player;
    RenderTexture rt;
    public override void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        CurrentData = pData;

        RectTr = GetComponent<RectTransform>();

        img = GetComponentInChildren<RawImage>();
        player = GetComponentInChildren<VideoPlayer>();
        player.url = (MediaManager.GetInstance().GetVideo(CurrentData.ContentNode[VideoMenuItemData.Video.Value].Value));
        // The texture is 500 wide and 282 high with a 24-bit depth buffer; the player draws into
        // it and the RawImage displays it.
        rt = new RenderTexture(500, 282, 24);
        player.targetTexture = rt;
        img.texture = rt;
        Url = pData.Url;
    }

    /// <summary>
    /// Selection and deselection leave this item unchanged.
    /// </summary>
    public override void Select(DataNode pData)
    {

    }
    public override void Deselect(DataNode pData)
    {
    }

    void OnDestroy()
    {
        Destroy(rt);
    }
}
