/*
 * Opens a full-screen slideshow when a thumbnail is clicked, and shows and sizes an alt-text
 * caption over it. The HTMLCreator reference must be set before any click, because onClick reads
 * the slideshow and video count from it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FullScreenSlideshowScript : MonoBehaviour
{

    public GameObject altText;
    public GameObject altBackground;
    public bool isVideo;
    [HideInInspector]
    public HTMLCreator daddy;

    public int index
    {
        get;
        set;
    }

    public void onClick()
    {
        daddy.fullScreenSlideshow.gameObject.SetActive(true);
        // Videos come first in the full-screen slideshow, so an image's index is shifted past
        // them: with 3 videos, image 0 opens slot 3.
        daddy.fullScreenSlideshow.SetIndex(isVideo ? index : index + daddy.nbOfVideos);
    }

    public void setAlt(string alt, Style altStyle=null)
    {
        altText.GetComponent<TextMeshProUGUI>().text = alt;        
        if(altStyle != null) {
            altStyle.Apply(altText, force:true);
            altStyle.Apply(altBackground, force:true);
        }
        else {
            // With no style given, the named default styles are applied instead.
            Style.GetStyle("alt_background").Apply(altBackground, force:true);
            Style.GetStyle("alt_text").Apply(altText, force:true);
        }
        altText.SetActive(true);
        altBackground.SetActive(true);
    }

    public void setAltSize(bool isVideo = false)
    {
        float x;
        float y;
        if (!isVideo)
        {
            x = transform.parent.GetComponent<RectTransform>().sizeDelta.x;
            y = GetComponent<RectTransform>().sizeDelta.x;
        }
        else
        {
            x = GetComponent<RectTransform>().sizeDelta.x;
            y = transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.x;
        }

        // The caption only narrows, never widens: with x 500 and y 400, both shrink by 100.
        if (x > y)
        {
            altBackground.GetComponent<RectTransform>().sizeDelta -= Vector2.right * (x - y);
            altText.GetComponent<RectTransform>().sizeDelta -= Vector2.right * (x - y);
        }
        

    }

}
