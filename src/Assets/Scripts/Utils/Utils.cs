/*
 * Stateless helpers used by the UI and the modules. They parse vectors from text, render a QR code
 * into a sprite, and test whether the pointer or first touch is over something hit by the event
 * system. They also instantiate a Resources prefab and return its component that implements a
 * given interface, hide or show an object after a delay, and size an image to cover a mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

public static class Utils
{
    /// <summary>
    /// "x, y" or "[x, y]" -> vector, zero when empty.
    /// </summary>
    public static Vector2 Str2Vec2(string pValue)
    {
        // Parsed as a 3D vector; the implicit conversion drops z.
        return Str2Vec3(pValue);
    }

    public static Vector3 Str2Vec3(string pValue)
    {
        Vector3 lResult = Vector3.zero;
        if (string.IsNullOrEmpty(pValue))
        {
            return lResult;
        }

        // Only the ends are trimmed of brackets, parentheses and spaces: "[1.5, 2]" splits into
        // "1.5" and " 2", giving (1.5, 2, 0). Components beyond the third are ignored. A part that
        // fails to parse gives 0, because TryParse sets its output to 0 on failure.
        string[] lParts = pValue.Trim('[', ']', '(', ')', ' ').Split(',');
        for (int i = 0; i < lParts.Length && i < 3; i++)
        {
            float lValue;
            float.TryParse(lParts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lValue);
            lResult[i] = lValue;
        }
        return lResult;
    }

    public static Sprite StringToQRCode(string pText, Color pLight, Color pDark, int pSize)
    {
        // A one-module quiet zone and UTF-8 text encoding; the texture takes the size of whatever
        // matrix the writer returns.
        var lHints = new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 1 }, { EncodeHintType.CHARACTER_SET, "UTF-8" } };
        BitMatrix lMatrix = new QRCodeWriter().encode(pText, BarcodeFormat.QR_CODE, pSize, pSize, lHints);

        Texture2D lTexture = new Texture2D(lMatrix.Width, lMatrix.Height, TextureFormat.RGBA32, false);
        // Row-major pixel array: with a 3-row matrix, matrix row 0 fills texture row 2.
        Color[] lPixels = new Color[lMatrix.Width * lMatrix.Height];
        for (int y = 0; y < lMatrix.Height; y++)
        {
            for (int x = 0; x < lMatrix.Width; x++)
            {
                // Texture rows go upwards, the matrix's rows downwards
                lPixels[(lMatrix.Height - 1 - y) * lMatrix.Width + x] = lMatrix[x, y] ? pDark : pLight;
            }
        }
        lTexture.SetPixels(lPixels);
        lTexture.Apply();
        return Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f));
    }

    public static bool IsPointerOverUIObject()
    {
        if (EventSystem.current == null)
        {
            return false;
        }
        PointerEventData lEventData = new PointerEventData(EventSystem.current);
        // The first touch takes priority over the mouse position when any touch is active.
        lEventData.position = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
        List<RaycastResult> lResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(lEventData, lResults);
        // A hit from any raycaster registered with the current event system counts, not only UI
        // graphics.
        return lResults.Count > 0;
    }

    /// <summary>
    /// Instantiates the view named pTemplateName and returns its component implementing pInterfaceType.
    /// </summary>
    public static Component CreateObjectWithInterface(string pTemplateName, Type pInterfaceType, out GameObject pObject)
    {
        pObject = null;
        GameObject lTemplate = Resources.Load<GameObject>(pTemplateName);
        // On a missing template an error is logged and null is returned, with pObject left null.
        if (lTemplate == null)
        {
            Debug.LogError("No template named " + pTemplateName);
            return null;
        }

        pObject = UnityEngine.Object.Instantiate(lTemplate);
        // The clone is renamed to the template name, which drops Unity's "(Clone)" suffix.
        pObject.name = pTemplateName;
        // The first matching component in GetComponents order is returned. If none matches, null
        // is returned while pObject is still instantiated.
        foreach (Component lComponent in pObject.GetComponents<Component>())
        {
            if (pInterfaceType.IsInstanceOfType(lComponent))
            {
                return lComponent;
            }
        }
        return null;
    }

    public static IEnumerator HideShowGameobject(GameObject pObject, bool pShow, float pDelay)
    {
        yield return new WaitForSeconds(pDelay);
        pObject.SetActive(pShow);
    }

    /// <summary>
    /// Sizes the image so that it fills the whole mask, keeping its aspect ratio (the edges are cut).
    /// </summary>
    public static void FitRectTr(Image pImage, RectTransform pMask)
    {
        RectTransform lRect = pImage.rectTransform;
        lRect.anchorMin = lRect.anchorMax = lRect.pivot = new Vector2(0.5f, 0.5f);
        lRect.anchoredPosition = Vector2.zero;

        Vector2 lMaskSize = pMask.rect.size;
        // With no sprite, or a mask of zero height, the image just takes the mask's size.
        if (pImage.sprite == null || lMaskSize.y <= 0f)
        {
            lRect.sizeDelta = lMaskSize;
            return;
        }
        float lImageRatio = pImage.sprite.rect.width / pImage.sprite.rect.height;
        float lMaskRatio = lMaskSize.x / lMaskSize.y;
        // Cover fit: a 400x200 sprite (ratio 2) in a 300x300 mask (ratio 1) gets 600x300, so 150
        // units spill out on each side and the mask cuts them.
        lRect.sizeDelta = lImageRatio > lMaskRatio ? new Vector2(lMaskSize.y * lImageRatio, lMaskSize.y) : new Vector2(lMaskSize.x, lMaskSize.x / lImageRatio);
    }
}
