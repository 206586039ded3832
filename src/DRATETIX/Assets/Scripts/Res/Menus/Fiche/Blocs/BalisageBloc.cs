using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc du balisage : nom du balisage et son icône sur un fond coloré
/// </summary>
public class BalisageBloc : MonoBehaviour
{
    public void SetInfos(string pTitle, Sprite pIconBackground, Style pStyle, Sprite pIcon, Color pColor)
    {
        Text lTitle = transform.Find("Title").GetComponent<Text>();
        lTitle.text = pTitle;
        lTitle.color = pStyle.GetColor(FicheBaseStyle.FicheTextColor);

        Image lBackground = transform.Find("IconBackground").GetComponent<Image>();
        lBackground.sprite = pIconBackground;
        lBackground.color = pColor;

        Image lIcon = transform.Find("IconBackground/Icon").GetComponent<Image>();
        lIcon.sprite = pIcon;
        lIcon.gameObject.SetActive(pIcon != null);
    }
}
