using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc de difficulté : pMax icônes dont les pValue premières sont "allumées"
/// </summary>
public class DifficultyBloc : MonoBehaviour
{
    public void SetInfos(string pTitle, Sprite pOn, Sprite pOff, int pValue, Color pTextColor, Color pBgColor, int pMax)
    {
        Text lTitle = transform.Find("Title").GetComponent<Text>();
        lTitle.text = pTitle;
        lTitle.color = pTextColor;
        GetComponent<Image>().color = pBgColor;

        // les icônes : le premier enfant de Icons sert de modèle
        Transform lIcons = transform.Find("Icons");
        GameObject lModel = lIcons.GetChild(0).gameObject;
        for (int li = lIcons.childCount; li < pMax; li++)
        {
            GameObject lIcon = Instantiate(lModel);
            lIcon.transform.SetParent(lIcons, false);
        }
        lIcons.GetComponent<CustomGridLayout>().constraintCount = pMax;

        for (int li = 0; li < lIcons.childCount; li++)
        {
            Image lImage = lIcons.GetChild(li).GetComponent<Image>();
            lImage.sprite = li < pValue ? pOn : pOff;
            lImage.gameObject.SetActive(li < pMax);
        }
    }
}
