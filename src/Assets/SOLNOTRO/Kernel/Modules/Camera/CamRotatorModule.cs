/*
 * Shows a draggable panoramic strip at the bottom of the main canvas that turns the camera when
 * dragged. Setup builds a background image, a center image and a RawImage child whose uvRect shows
 * only the slice of the 360° texture matching the camera's horizontal field of view. The
 * ImageRotatorZone on that child handles the drags and moves the uvRect. Every frame, Update calls
 * UpdateModule, which shows the strip only in the basic camera mode and only while the simulation
 * profile is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CamRotatorModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "CamRotatorModule"; }
    public override MenuType GetMenuType() { return MenuType.Module; }

    public static CamRotatorModuleStyle Background = new CamRotatorModuleStyle("CamRotatorModule_BackgroundImage", InfosType.Image, "Image de fond");
    public static CamRotatorModuleStyle FrontImage = new CamRotatorModuleStyle("CamRotatorModule_FrontImage", InfosType.Image, "Image front");
    public static CamRotatorModuleStyle CenterImage = new CamRotatorModuleStyle("CamRotatorModule_CenterImage", InfosType.Image, "Image Center");
    /// <summary>
    /// Setup reads this key with GetVec3 and applies it as anchoredPosition3D, measured from the
    /// bottom-centre anchor.
    /// </summary>
    public static CamRotatorModuleStyle Position = new CamRotatorModuleStyle("CamRotatorModule_Position", InfosType.Vector2, "Position de la boussole");
	public static CamRotatorModuleStyle Size = new CamRotatorModuleStyle("CamRotatorModule_Size", InfosType.Vector2, "Taille de la boussole");

	public CamRotatorModuleStyle(string name, InfosType type, string desc) : base(name, type, desc) { }
}

public class CamRotatorModule : MonoBehaviour, IModule
{
	private RawImage mImg;
	private GameObject RotatorUI;
	private ImageRotatorZone imgRotator;

	public void Activate() { }
    public void Deactivate() { }
    public bool SetMode(int pMode) { return true; }

    /// <summary>
    /// Pointer id of the drag the ImageRotatorZone is handling. It is -1 before any drag and
    /// int.MinValue after a drag ends.
    /// </summary>
    public int PointerIdUse
	{
		get
		{
			return imgRotator.currentPointerId;
		}
	}

	void Update()
    {
        UpdateModule();
    }

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
		RotatorUI = new GameObject("RotatorBg");
		// Layer 5 is Unity's built-in UI layer. SetAsLastSibling draws the strip over the canvas's
		// earlier children.
		RotatorUI.layer = 5;
        RotatorUI.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        RotatorUI.transform.SetAsLastSibling();
		
		// Repeat wrapping lets the uvRect start at a negative u and wrap across the texture's
		// seam.
		Texture2D rotatorImg = pStyle.GetTexture2D(CamRotatorModuleStyle.FrontImage, FilterMode.Trilinear, TextureWrapMode.Repeat);
		float fovRad = BaseApplication.GetInstance().CameraMgr.GetCamera().fieldOfView * Mathf.Deg2Rad; // vertical Field of view
		float hFOVrad = 2 * Mathf.Atan(Mathf.Tan(fovRad / 2) * BaseApplication.GetInstance().CameraMgr.GetCamera().aspect); // horizontal Field of view
		// Example: a vertical FOV of 60° at a 16:9 aspect gives a horizontal FOV of about 91.5°,
		// so angle360Scale is about 0.254 of the texture width.
		float angle360Scale = Mathf.Rad2Deg * hFOVrad / 360; // fraction de la largeur de la texture qui correspon à 360°
		
		float oScaleX = pStyle.GetVec2(CamRotatorModuleStyle.Size).x;
		// The height keeps the visible slice at the texture's aspect. With a width of 400,
		// angle360Scale of 0.254 and a 2048 x 64 texture, the height is 400 / 0.254 * 64 / 2048 ≈
		// 49.2. Only the x of the Size style is used.
		float oScaleY = oScaleX / angle360Scale * rotatorImg.height / rotatorImg.width;

		
		GameObject center = new GameObject("center");
		center.transform.SetParent(RotatorUI.transform);
		Image centerImage = center.AddComponent<Image>();
		centerImage.sprite = pStyle.GetSprite(CamRotatorModuleStyle.CenterImage);
		centerImage.rectTransform.anchorMin = Vector2.zero;
		centerImage.rectTransform.anchorMax = Vector2.one;
		centerImage.rectTransform.offsetMin = Vector2.zero;
		centerImage.rectTransform.offsetMax = Vector2.zero;
		centerImage.preserveAspect = true;
		center.AddComponent<CanvasGroup>().blocksRaycasts = false;// on bloque pas le raycast, ce sera le parent qui le fera, comme ça c'est le parent qui gère les drags and drops

		Image img = RotatorUI.AddComponent<Image>();
		img.sprite = pStyle.GetSprite(CamRotatorModuleStyle.Background);
		
		RectTransform uiRt = img.rectTransform;
		uiRt.localScale = Vector3.one;
		// Pivot and anchors sit at the bottom centre, so the sizes set below grow upward and
		// outward from that point.
		uiRt.pivot = uiRt.anchorMax = uiRt.anchorMin = new Vector2(0.5f, 0);
		uiRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, oScaleX);
		uiRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, oScaleY);
		uiRt.anchoredPosition3D = pStyle.GetVec3(CamRotatorModuleStyle.Position);

		GameObject rawImg = new GameObject("RotatorImage");
        rawImg.transform.SetParent(uiRt);
		// The zone and the RawImage share this object, so the zone's GetComponentInChildren lookup
		// finds this RawImage.
		imgRotator = rawImg.AddComponent<ImageRotatorZone>();
        mImg = rawImg.AddComponent<RawImage>();

        mImg.rectTransform.anchorMax = new Vector2(1, 1);
		mImg.rectTransform.anchorMin = new Vector2(0, 0);
		mImg.rectTransform.offsetMin = new Vector2(0, 0);
		mImg.rectTransform.offsetMax = new Vector2(0, 0);

		mImg.texture = rotatorImg;

		// The window has width angle360Scale and is centred on u = 0. Its start is saved as
		// textureDelta, the base to which the zone adds the camera heading.
		mImg.uvRect = new Rect(-angle360Scale / 2, 0, angle360Scale, 1);
		imgRotator.textureDelta = mImg.uvRect.x;

        yield return null;
    }

	void OnClick()
	{
		BaseApplication.GetInstance().CameraMgr.AnimateRotAround(90, 0.5f);
	}
	

    public void UpdateModule()
    {
		//Pilote la visibilité de la boussolle
		bool isVertical = false;
		SimulationModule m;
		// isVertical stays false when no SimulationModule is registered.
		if (BaseApplication.GetModule<SimulationModule>(out m))
			isVertical = m.mProfil.gameObject.activeSelf;
		RotatorUI.SetActive(BaseApplication.GetInstance().CameraMgr.Mode == CamMode.Basic && !isVertical);
	}

	public void UpdateLanguage()
    {
	}
}
