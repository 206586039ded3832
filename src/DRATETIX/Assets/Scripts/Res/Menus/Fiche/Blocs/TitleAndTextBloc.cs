/*
 * Sets the block's title text and colour and its body text; the body keeps its own colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc titre + texte (départ, commune, topoguide)
/// </summary>
public class TitleAndTextBloc : MonoBehaviour
{
    public void SetInfos(string pTitle, string pText, Color pTitleColor)
    {
        Text lTitle = transform.Find("Title").GetComponent<Text>();
        lTitle.text = pTitle;
        lTitle.color = pTitleColor;
        transform.Find("Text").GetComponent<Text>().text = pText;
    }
}
