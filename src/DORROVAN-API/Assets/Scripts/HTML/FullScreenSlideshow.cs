using UnityEngine;

/// <summary>
/// Diaporama plein écran : un enfant par diapositive, seule celle de l'index courant est affichée.
/// </summary>
public class FullScreenSlideshow : MonoBehaviour
{
    public void SetIndex(int pIndex)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == pIndex);
        }
    }
}
