/*
 * Shows the items of a sheet one at a time from a single combined index: images come first, then
 * videos. SetItems must run before Next or Previous. It shows item 0, and shows the arrows only
 * when there are at least two items. Next and Previous wrap around the ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Visionneuse des photos puis des vidéos d'une fiche : affiche le premier élément, boutons suivant / précédent
/// </summary>
public class ImageViewer : MonoBehaviour
{
    List<Texture2D> mImages;
    List<string> mVideos;
    int mIndex;
    RenderTexture mRenderTexture;

    public void SetItems(List<Texture2D> pImages, List<string> pVideos, Style pStyle)
    {
        mImages = pImages;
        mVideos = pVideos;

        if (mVideos.Count > 0)
        {
            // The render texture is made only when there are videos; a 500x281 target with a
            // 24-bit depth buffer.
            mRenderTexture = new RenderTexture(500, 281, 24);
            transform.Find("Video").GetComponent<VideoPlayer>().targetTexture = mRenderTexture;
            transform.Find("Video").GetComponent<RawImage>().texture = mRenderTexture;
        }

        bool lSeveral = mImages.Count + mVideos.Count > 1;
        foreach (string lName in new string[] { "Previous", "Next" })
        {
            Transform lButton = transform.Find(lName);
            lButton.GetComponent<Image>().color = pStyle.GetColor(FicheBaseStyle.FicheTextColor);
            lButton.gameObject.SetActive(lSeveral);
        }

        Show(0);
    }

    public void Next()
    {
        // With 2 images and 1 video, Next from index 2 returns to 0.
        Show((mIndex + 1) % (mImages.Count + mVideos.Count));
    }

    public void Previous()
    {
        int lCount = mImages.Count + mVideos.Count;
        // Adding lCount keeps the modulo positive: from 0 with 3 items, (0 + 3 - 1) % 3 = 2.
        Show((mIndex + lCount - 1) % lCount);
    }

    private void Show(int pIndex)
    {
        mIndex = pIndex;
        // Indices past the images address videos: with 2 images, index 2 plays mVideos[0].
        bool lIsVideo = pIndex >= mImages.Count;
        RawImage lImage = transform.Find("Image").GetComponent<RawImage>();
        VideoPlayer lPlayer = transform.Find("Video").GetComponent<VideoPlayer>();
        lImage.gameObject.SetActive(!lIsVideo);
        lPlayer.gameObject.SetActive(lIsVideo);
        if (lIsVideo)
        {
            lPlayer.url = mVideos[pIndex - mImages.Count];
            lPlayer.Play();
        }
        else
        {
            lImage.texture = mImages[pIndex];
        }
    }

    void OnDestroy()
    {
        Destroy(mRenderTexture);
    }
}
