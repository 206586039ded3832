using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Panneau de la simulation : profil altimétrique de la trace, curseur de progression, vitesse et boutons lecture / pause / stop.
/// </summary>
public class ProfilElevationScript : MonoBehaviour
{
    public SliderScript sliderScript;
    public Button SpeedButton;
    public SimuButtons simuButtons;
    public RawImage profileImage;               ///< Reçoit le dessin du profil
    public Color profileColor = new Color(0.3f, 0.5f, 0.3f, 0.8f);

    private List<float> mAltitudes = new List<float>();    ///< Altitude (m) à chaque point de la trace
    private Texture2D mTexture;

    public void Setup()
    {
        mTexture = new Texture2D(256, 64);
        profileImage.texture = mTexture;
        simuButtons.simuStopped();
    }

    // Le panneau ne se montre qu'avec une trace (caché après le Setup de SimulationModule, qui lit ses textes)
    private void Start()
    {
        Hide();
    }

    public void SetProfile(List<Vector3> pTrack)
    {
        float lScale = BaseApplication.GetInstance().CoordSystem.Scale;
        mAltitudes.Clear();
        foreach (Vector3 lPoint in pTrack)
        {
            mAltitudes.Add(lPoint.y / lScale);
        }

        // Remplissage sous la courbe, en fonction de la distance parcourue
        TrackUtils lTrack = new TrackUtils(pTrack);
        float lMin = Mathf.Min(mAltitudes.ToArray());
        float lRange = Mathf.Max(Mathf.Max(mAltitudes.ToArray()) - lMin, 1f);
        Color[] lPixels = new Color[mTexture.width * mTexture.height];
        for (int x = 0; x < mTexture.width; x++)
        {
            float lHeight = (GetAltitude(lTrack.GetSeg(x / (mTexture.width - 1f))) - lMin) / lRange;
            int lTop = (int)((0.1f + 0.9f * lHeight) * (mTexture.height - 1));
            for (int y = 0; y < mTexture.height; y++)
            {
                lPixels[y * mTexture.width + x] = y <= lTop ? profileColor : Color.clear;
            }
        }
        mTexture.SetPixels(lPixels);
        mTexture.Apply();
    }

    public float GetAltitude(int pSeg)
    {
        return mAltitudes[pSeg];
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void UpdateLanguage()
    {
        SetText(simuButtons.playButton, "Simulation_Play");
        SetText(simuButtons.pauseButton, "Simulation_Pause");
        SetText(simuButtons.stopButton, "Simulation_Stop");
    }

    // Les boutons cachés gardent leur texte à jour
    private static void SetText(Button pButton, string pKey)
    {
        pButton.GetComponentsInChildren<Text>(true)[0].text = LanguageManager.GetValue(pKey);
    }
}

/// <summary>
/// Boutons lecture / pause / stop de la simulation : seuls ceux utiles à l'état courant sont affichés.
/// </summary>
public class SimuButtons : MonoBehaviour
{
    public Button playButton;
    public Button pauseButton;
    public Button stopButton;

    public void simuPlaying()
    {
        SetButtons(false, true, true);
    }

    public void simuPaused()
    {
        SetButtons(true, false, true);
    }

    public void simuStopped()
    {
        SetButtons(true, false, false);
    }

    private void SetButtons(bool pPlay, bool pPause, bool pStop)
    {
        playButton.gameObject.SetActive(pPlay);
        pauseButton.gameObject.SetActive(pPause);
        stopButton.gameObject.SetActive(pStop);
    }

    public void PlayClick()
    {
        SimulationModule lModule;
        if (BaseApplication.GetModule(out lModule))
        {
            lModule.Play();
        }
    }

    public void PauseClick()
    {
        SimulationModule lModule;
        if (BaseApplication.GetModule(out lModule))
        {
            lModule.Pause();
        }
    }

    public void StopClick()
    {
        SimulationModule lModule;
        if (BaseApplication.GetModule(out lModule))
        {
            lModule.Stop();
        }
    }
}

/// <summary>
/// Signale à SliderScript l'appui et le relâchement sur le curseur.
/// </summary>
public class SliderTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        GetComponent<SliderScript>().TouchDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        GetComponent<SliderScript>().TouchUp();
    }
}
