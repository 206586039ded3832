/*
 * Lays out the active children every frame as a grid anchored top-left, each column being the rect
 * width divided by constraintCount. Children are placed left to right, then on the next row down,
 * each row as tall as its tallest child. Only widths are forced; heights stay those of the
 * children.
 */
using UnityEngine;

/// <summary>
/// Grille simple : place les enfants actifs en lignes de constraintCount colonnes,
/// chaque ligne prend la hauteur de son plus grand élément.
/// </summary>
public class CustomGridLayout : MonoBehaviour
{
    public int constraintCount = 1;

    void LateUpdate()
    {
        RectTransform lRect = GetComponent<RectTransform>();
        float lCellWidth = lRect.rect.width / constraintCount;
        float lY = 0;
        float lRowHeight = 0;
        int lColumn = 0;
        for (int li = 0; li < transform.childCount; li++)
        {
            RectTransform lChild = transform.GetChild(li).GetComponent<RectTransform>();
            if (!lChild.gameObject.activeSelf)
                continue;

            lChild.anchorMin = new Vector2(0, 1);
            lChild.anchorMax = new Vector2(0, 1);
            lChild.pivot = new Vector2(0, 1);
            lChild.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lCellWidth);
            lChild.anchoredPosition = new Vector2(lColumn * lCellWidth, -lY);
            // Read after the width change, so a child that sizes its height from its width is
            // measured with its new width.
            lRowHeight = Mathf.Max(lRowHeight, lChild.rect.height);

            lColumn++;
            // With 5 children and 2 columns, rows hold 2, 2 and 1; a row is only added to lY once
            // it is full.
            if (lColumn == constraintCount)
            {
                lColumn = 0;
                lY += lRowHeight;
                lRowHeight = 0;
            }
        }
    }
}
