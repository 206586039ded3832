using System.Collections.Generic;
using UnityEngine;

public class TrackStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "TrackModule"; }
    public override MenuType GetMenuType() { return MenuType.Module; }

    public TrackStyle(string name, InfosType type, string desc) : base(name, type, desc) { }

    public static TrackStyle simulationObject = new TrackStyle("Track_simulationObject", InfosType.String, "Objet 3D (Resources) qui parcourt le tracé pendant la simulation");
    public static TrackStyle color = new TrackStyle("Track_color", InfosType.Color, "Couleur des tracés");
    public static TrackStyle selectedColor = new TrackStyle("Track_selectedColor", InfosType.Color, "Couleur d'un tracé sélectionné");
    public static TrackStyle width = new TrackStyle("Track_width", InfosType.Float, "Largeur des tracés, en mètres");
}

/// <summary>
/// Affiche les tracés : une ligne par tracé, dans une boîte de collision qui englobe ses points et la bande autour
/// d'eux où MenuManager.OnTouchClick ouvre le tracé (40 pixels).
/// </summary>
public class TrackModule : MapObjectModule<Track>
{
    protected override GameObject CreateObject(Track pTrack)
    {
        GameObject lGo = CreateBoxOver(pTrack.Points);
        lGo.GetComponent<BoxCollider>().size += Vector3.one * 2 * GroundWidthOfPixels(pTrack.Points, 40);
        LineRenderer lLine = lGo.AddComponent<LineRenderer>();
        lLine.material = new Material(Shader.Find("Sprites/Default"));
        lLine.widthMultiplier = StyleFor(pTrack, TrackStyle.width).GetFloat(TrackStyle.width) * BaseApplication.GetInstance().CoordSystem.Scale;
        lLine.positionCount = pTrack.Points.Count;
        lLine.SetPositions(pTrack.Points.ToArray());
        return lGo;
    }

    /// <summary>
    /// Largeur au sol de pPixels pixels de l'écran au point le plus éloigné, vu de la caméra (en mode Basic, elle ne fait que
    /// tourner sur place) : distance * angle par pixel / sinus de l'angle sous lequel elle voit le sol.
    /// </summary>
    private static float GroundWidthOfPixels(List<Vector3> pPoints, float pPixels)
    {
        Camera lCam = BaseApplication.GetInstance().CameraMgr.GetCamera();
        float lPixelAngle = 2 * Mathf.Tan(lCam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
        float lWidth = 0;
        foreach (Vector3 lP in pPoints)
        {
            Vector3 lToPoint = lP - lCam.transform.position;
            lWidth = Mathf.Max(lWidth, pPixels * lPixelAngle * lToPoint.sqrMagnitude / Mathf.Max(-lToPoint.y, 0.01f));
        }
        return lWidth;
    }

    protected override void SetLook(Track pTrack, bool pSelected)
    {
        TrackStyle lKey = pSelected ? TrackStyle.selectedColor : TrackStyle.color;
        pTrack.gameObject.GetComponent<Renderer>().material.color = StyleFor(pTrack, lKey).GetColor(lKey);
    }
}
