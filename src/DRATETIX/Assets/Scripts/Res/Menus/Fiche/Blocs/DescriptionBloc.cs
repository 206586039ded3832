/*
 * Fills a quoted description block: sets the text and its style colour, then the opening and
 * closing quote sprites from the same style.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc de description entre guillemets
/// </summary>
public class DescriptionBloc : MonoBehaviour
{
    public void SetDescription(string pDescription, Style pStyle)
    {
        Text lText = transform.Find("Text").GetComponent<Text>();
        lText.text = pDescription;
        lText.color = pStyle.GetColor(FicheBaseStyle.FicheTextColor);

        transform.Find("OpenQuote").GetComponent<Image>().sprite = pStyle.GetSprite(FicheBaseStyle.openQuote);
        transform.Find("CloseQuote").GetComponent<Image>().sprite = pStyle.GetSprite(FicheBaseStyle.closeQuote);
    }
}
