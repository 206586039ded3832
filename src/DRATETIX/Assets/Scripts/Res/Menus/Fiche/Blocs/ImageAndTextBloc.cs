using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc icône + texte (type de trajet, type de vélo)
/// </summary>
public class ImageAndTextBloc : MonoBehaviour
{
    public void SetInfos(Sprite pSprite, string pText, Color pBgColor, Color pTextColor)
    {
        GetComponent<Image>().color = pBgColor;
        transform.Find("Image").GetComponent<Image>().sprite = pSprite;

        Text lText = transform.Find("Text").GetComponent<Text>();
        lText.text = pText;
        lText.color = pTextColor;
    }
}
