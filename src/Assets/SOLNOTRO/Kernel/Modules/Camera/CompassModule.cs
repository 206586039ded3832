/*
 * Draws a compass on the main canvas whose needle turns with the camera's heading. Setup makes
 * this object a full-canvas RectTransform that lets clicks through. It adds a static background
 * image anchored at the bottom centre, stretches a front image over it, and caches the camera
 * manager's transform. Update then calls UpdateModule each frame to copy the camera's yaw onto the
 * front image's z rotation. Activate and Deactivate toggle the whole object, which also stops
 * those updates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CompassModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override MenuType GetMenuType() { return MenuType.Module; }
    public override string GetRefClassName() { return "CompassModule"; }

    public static CompassModuleStyle Background = new CompassModuleStyle("CompassModule_BackgroundImage", InfosType.Image, "Image de fond");
    public static CompassModuleStyle FrontImage = new CompassModuleStyle("CompassModule_FrontImage", InfosType.Image, "Image front");
	public static CompassModuleStyle Position = new CompassModuleStyle("CompassModule_Position", InfosType.Vector2, "Position de la boussole");
    /// <summary>
    /// Setup uses both components: x is the width and y the height of the static part.
    /// </summary>
    public static CompassModuleStyle Size = new CompassModuleStyle("CompassModule_Size", InfosType.Vector2, "Position de la boussole");

	public CompassModuleStyle(string name, InfosType type, string desc) : base(name, type, desc) { }
}

public class CompassModule : MonoBehaviour, IModule
{
    private Transform camTransform;

    public Image compassMobilePart;
    public Image compassStaticPart;

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        // The object fills the canvas, so the static part's anchored position is measured from the
        // canvas's bottom centre.
        RectTransform rect = gameObject.AddComponent<RectTransform>();
        rect.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 1);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;

        // la boussole ne fait qu'afficher : elle laisse passer les clics
        gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;

        compassStaticPart = new GameObject("StaticPart").AddComponent<Image>();
        compassStaticPart.sprite = pStyle.GetSprite(CompassModuleStyle.Background);
        RectTransform lStaticRt = compassStaticPart.rectTransform;
        lStaticRt.SetParent(rect);
        lStaticRt.localScale = Vector3.one;
        lStaticRt.pivot = lStaticRt.anchorMax = lStaticRt.anchorMin = new Vector2(0.5f, 0);
        lStaticRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pStyle.GetVec2(CompassModuleStyle.Size).x);
        lStaticRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pStyle.GetVec2(CompassModuleStyle.Size).y);
        lStaticRt.anchoredPosition = pStyle.GetVec2(CompassModuleStyle.Position);

        // Stretched with zero offsets over the static part, so it keeps the same size and turns
        // about its centre.
        compassMobilePart = new GameObject("MobilePart").AddComponent<Image>();
        compassMobilePart.sprite = pStyle.GetSprite(CompassModuleStyle.FrontImage);
        RectTransform lMobileRt = compassMobilePart.rectTransform;
        lMobileRt.SetParent(lStaticRt);
        lMobileRt.localScale = Vector3.one;
        lMobileRt.anchorMin = Vector2.zero;
        lMobileRt.anchorMax = Vector2.one;
        lMobileRt.offsetMin = Vector2.zero;
        lMobileRt.offsetMax = Vector2.zero;

        // UpdateModule reads this cached transform every frame.
        camTransform = BaseApplication.GetInstance().CameraMgr.transform;
        yield return null;
    }
    public void Activate()
    {
        gameObject.SetActive(true);
    }
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
    public bool SetMode(int pMode)
    {
        return true;
    }

    public void UpdateModule()
    {
        // l'aiguille garde le nord : elle tourne avec le cap de la caméra
        compassMobilePart.rectTransform.localEulerAngles = new Vector3(0, 0, camTransform.eulerAngles.y);
    }

    void Update()
    {
        UpdateModule();
    }

    public void UpdateLanguage()
    {
    }
}
