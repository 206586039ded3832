/*
 * Fills the distance, duration and elevation rows of a hike block, hiding each row whose value is
 * null or empty. SetColor tints the block background and every text under it, inactive ones
 * included.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bloc distance / durée / dénivelé, chaque info vide est cachée
/// </summary>
public class InfosRandoBloc : MonoBehaviour
{
    public void SetInfos(string pDistance, string pUnit, string pDuration, string pElevation)
    {
        SetValue("Distance", pDistance);
        // The unit is set even when the distance is empty; it is then hidden along with its
        // Distance row.
        transform.Find("Distance/Unit").GetComponent<Text>().text = pUnit;
        SetValue("Duration", pDuration);
        SetValue("Elevation", pElevation);
    }

    public void SetColor(Color pBlocColor, Color pTextColor)
    {
        GetComponent<Image>().color = pBlocColor;
        foreach (Text lText in GetComponentsInChildren<Text>(true))
        {
            lText.color = pTextColor;
        }
    }

    private void SetValue(string pPath, string pValue)
    {
        transform.Find(pPath + "/Value").GetComponent<Text>().text = pValue;
        transform.Find(pPath).gameObject.SetActive(!string.IsNullOrEmpty(pValue));
    }
}
