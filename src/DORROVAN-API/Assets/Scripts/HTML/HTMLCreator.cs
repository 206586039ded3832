using UnityEngine;

/// <summary>
/// Page HTML construite en vue : ses vignettes (FullScreenSlideshowScript) ouvrent le diaporama plein écran,
/// dont les vidéos viennent en premier, suivies des images.
/// </summary>
public class HTMLCreator : MonoBehaviour
{
    public FullScreenSlideshow fullScreenSlideshow;
    public int nbOfVideos;
}
