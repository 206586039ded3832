using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grille de labels : une entrée (icône + texte) par label, le bloc est caché sans label
/// </summary>
public class ImageAndTextGridBloc : MonoBehaviour
{
    public void SetInfos(Dictionary<string, Sprite> pLabels, Color pImageColor, Color pTextColor)
    {
        // l'entrée "Entry" (inactive) sert de modèle
        GameObject lModel = transform.Find("Entry").gameObject;
        foreach (KeyValuePair<string, Sprite> lLabel in pLabels)
        {
            GameObject lEntry = Instantiate(lModel);
            lEntry.transform.SetParent(transform, false);
            lEntry.SetActive(true);

            Image lImage = lEntry.transform.Find("Image").GetComponent<Image>();
            lImage.sprite = lLabel.Value;
            lImage.color = pImageColor;

            Text lText = lEntry.transform.Find("Text").GetComponent<Text>();
            lText.text = lLabel.Key;
            lText.color = pTextColor;
        }
        gameObject.SetActive(pLabels.Count > 0);
    }
}
