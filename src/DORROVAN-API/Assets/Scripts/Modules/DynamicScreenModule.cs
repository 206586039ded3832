/*
 * Builds a full-screen slideshow that cycles through the images and videos listed in the
 * "dynamicScreenData" node, with an animated touch icon on top. The Setup coroutine loads the
 * canvas prefab, applies padding and icon settings from the style, builds one MediaInfo per entry,
 * shows the first entry and sets isInit so that Update starts calling UpdateModule. UpdateModule
 * moves to the next media once its display time has passed and the video player is idle, and
 * separately steps through the icon sprites. Tapping the transparent button deactivates the
 * canvas, and Update then stops advancing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using System;

public class DynamicScreenModule : MonoBehaviour, IModule
{
    #region Media

    public enum MediaType {Image, Video};

    #endregion

    /// <summary>
    /// Playlist in data order; currentMedia indexes into it and wraps back to 0 after the last
    /// entry.
    /// </summary>
    List<MediaInfo> mediasToShow = new List<MediaInfo>();
    private int currentMedia = 0;
    private bool isInit = false;
    
    GameObject CanvasDynamic = null;
    Image displayImage;
    Image iconImg;
    RawImage displayVideo;
    VideoPlayer player;
    Sprite[] mIconSprites = null;
    private int currentIcon = 0;
    /// <summary>
    /// Seconds each icon sprite stays on screen; Setup replaces this with the style value.
    /// </summary>
    float mSpriteDuration = 0.2f;
    /// <summary>
    /// lastChangeTime times the icon animation, while lastSwitch records when SetMedia last ran and
    /// is compared against TimeToShow.
    /// </summary>
    float lastChangeTime;
    float lastSwitch;

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        DataNode lData = DataManager.GetInstance().GetNode("dynamicScreenData");

        // With no data node, no canvas is created and isInit stays false, so Update never calls
        // UpdateModule.
        if(lData == null)//if no data
        {
            yield break;//end of coroutine
        }

        //init data from dataCenter
        CanvasDynamic = GameObject.Instantiate(Resources.Load("DynamicScreenCanvas", typeof(GameObject))) as GameObject;

        //init gameobject for control extinction
        CanvasDynamic.transform.Find("Background/TransparentButton").GetComponent<Button>().onClick.AddListener(() => { Deactivate(); });

        displayImage = CanvasDynamic.transform.Find("Background/DisplayImage").GetComponent<Image>();
        displayVideo = CanvasDynamic.transform.Find("Background/DisplayVideo").GetComponent<RawImage>();
        iconImg = CanvasDynamic.transform.Find("Background/Touch").GetComponent<Image>();
        Vector4 lPadding = pStyle.GetVec4(DynamicScreenModuleStyle.ViewPadding);
        // Padding is read as x left, y top, z right, w bottom; for example (10,20,30,40) gives
        // offsetMin (10,40) and offsetMax (-30,-20).
        displayImage.rectTransform.offsetMin = displayVideo.rectTransform.offsetMin = new Vector2(lPadding.x, lPadding.w);
        displayImage.rectTransform.offsetMax = displayVideo.rectTransform.offsetMax = new Vector2(-lPadding.z, -lPadding.y);
        lPadding = pStyle.GetVec4(DynamicScreenModuleStyle.IconPadding);
        iconImg.rectTransform.offsetMin = new Vector2(lPadding.x, lPadding.w);
        iconImg.rectTransform.offsetMax = new Vector2(-lPadding.z, -lPadding.y);

        mSpriteDuration = pStyle.GetFloat(DynamicScreenModuleStyle.IconsTime);
        mIconSprites = pStyle.GetSpriteArray(DynamicScreenModuleStyle.Icons);
        // With a single sprite the icon is shown but never animates, because UpdateModule needs
        // more than one.
        if (mIconSprites != null && mIconSprites.Length != 0)
        {
            currentIcon = 0;
            iconImg.sprite = mIconSprites[currentIcon];
        }

        player = displayVideo.GetComponent<VideoPlayer>();
        // The handlers are subscribed once here and then serve every video played by this player.
        player.prepareCompleted += Player_prepareCompleted;
        player.errorReceived += Player_errorReceived;

        //get onglets
        for (int i = 0; i < lData.ContentNode[DynamicScreenModuleData.Images.Value].Count; i++)
        {
            // The default is 10 seconds when the Times list is missing or shorter than Images, so
            // with 3 images and 2 times the third gets 10; MediaInfo overrides this for videos and
            // missing images.
            float lTime = 10f;
            if(lData.ContentNode[DynamicScreenModuleData.Times.Value] != null && i < lData.ContentNode[DynamicScreenModuleData.Times.Value].Count)
            {
                lTime = (float)lData.ContentNode[DynamicScreenModuleData.Times.Value][i];
            }

            mediasToShow.Add(new MediaInfo((string)lData.ContentNode[DynamicScreenModuleData.Images.Value][i], lTime));
        }

        yield return null;

        Activate();

        if (mediasToShow.Count > 0)
        {
            currentMedia = 0;
            lastChangeTime = Time.time;
            SetMedia(mediasToShow[currentMedia]);
        }

        isInit = true;
    }

    /// <summary>
    /// Turns a media id into either a sprite or a video file path, plus the number of seconds it
    /// stays on screen.
    /// </summary>
    class MediaInfo
    {
        public Sprite Image;
        public string Video;
        public MediaType TypeMedia;
        public float TimeToShow;

        public MediaInfo(string id, float time)
        {
            TimeToShow = time;

            if (MediaManager.GetInstance().IsVideo(id))
            {
                TypeMedia = MediaType.Video;
                Video = MediaManager.GetInstance().GetVideo(id);

                if (File.Exists(Video))
                {
                    // For a video the 5 seconds acts as a minimum, because UpdateModule also waits
                    // until the player stops playing.
                    TimeToShow = 5f;
                }
                else
                {
                    // A missing video file gets -1, so the elapsed-time check passes on the next
                    // frame and the slideshow moves past it.
                    TimeToShow = -1;
                }
            }
            else
            {
                TypeMedia = MediaType.Image;
                Image = MediaManager.GetInstance().GetSprite(id, UnityEngine.FilterMode.Trilinear, TextureWrapMode.Clamp);

                if(Image == null)
                {
                    // A missing sprite gets 0, so it is replaced on the next frame.
                    TimeToShow = 0;
                }
            }

            
        }

    }

    public void Activate()
    {
        if (CanvasDynamic != null)
            CanvasDynamic.SetActive(true);
    }

    public void Deactivate()
    {
        if (CanvasDynamic != null)
            CanvasDynamic.SetActive(false);
    }

    public bool SetMode(int pMode)
    {
        return true;
    }

    public void UpdateLanguage()
    {
        
    }

    void Update()
    {
        if (isInit)
        {
            if (CanvasDynamic != null && CanvasDynamic.activeSelf && mediasToShow.Count != 0)
            {
                UpdateModule();
            }  
        }
    }

    public void UpdateModule()
    {
        // Both conditions must hold, so a playing video holds the slideshow until it ends, even
        // after its TimeToShow has passed.
        if (Time.time - lastSwitch > mediasToShow[currentMedia].TimeToShow && !player.isPlaying)
        {
            currentMedia++;
            if (currentMedia >= mediasToShow.Count)
            {
                currentMedia = 0;
            }

            SetMedia(mediasToShow[currentMedia]);
        }

        // Icon cycling runs on its own timer, independent of the media switches.
        if (mIconSprites != null && mIconSprites.Length > 1 && (Time.time - lastChangeTime > mSpriteDuration))
        {
            currentIcon++;
            if (currentIcon >= mIconSprites.Length)
            {
                currentIcon = 0;
            }

            lastChangeTime = Time.time;
            iconImg.sprite = mIconSprites[currentIcon];
        }
    }

    private void SetMedia(MediaInfo lInfo)
    {
        Debug.Log("Set media");

        switch (lInfo.TypeMedia)
        {
            case MediaType.Image:
                SetImage(lInfo.Image);
                break;
            case MediaType.Video:
                SetVideo(lInfo.Video);
                break;
        }

        // Restarts the display timer for the media just set.
        lastSwitch = Time.time;
    }

    private void SetVideo(string pVideo)
    {
        displayVideo.gameObject.SetActive(true);
        // Destroys the previous render texture so each video allocates one new texture, sized to
        // the display rect in pixels with a 24-bit depth buffer.
        Destroy(player.targetTexture);
        RenderTexture render = new RenderTexture((int)displayVideo.rectTransform.rect.width, (int)displayVideo.rectTransform.rect.height, 24);
        player.targetTexture = render;
        Debug.Log(pVideo);
        player.renderMode = VideoRenderMode.RenderTexture;
        // The local file path becomes a file URL for the player.
        player.url = "file://" + pVideo;
        player.Prepare();
        Debug.Log("Prepare");
        // Playback does not start here; it begins in Player_prepareCompleted once preparation
        // finishes.
        displayVideo.texture = render;
    }

    private void Player_errorReceived(VideoPlayer source, string message)
    {
        Debug.LogError("Error on video player : " + message);
    }

    private void Player_prepareCompleted(VideoPlayer source)
    {
        // The previous image stays visible until the video is ready, and is hidden only now.
        displayImage.gameObject.SetActive(false);
        player.Play();
    }

    private void SetImage(Sprite pSprite)
    {
        displayImage.sprite = pSprite;
        displayImage.gameObject.SetActive(true);
        displayVideo.gameObject.SetActive(false);
    }
}
