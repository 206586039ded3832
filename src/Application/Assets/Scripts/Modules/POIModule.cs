/*
 * Declares the style keys for points of interest and draws each point as a cube. MapObjectModule
 * calls CreateObject once per point during Setup, then SetLook on each selection change; both read
 * from the point's own style when it gives the key, else from the module's.
 */
using UnityEngine;

public class POIModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "POIModule"; }
    public override MenuType GetMenuType() { return MenuType.Module; }

    public POIModuleStyle(string name, InfosType type, string desc) : base(name, type, desc) { }

    public static POIModuleStyle color = new POIModuleStyle("POIModule_color", InfosType.Color, "Couleur des points");
    public static POIModuleStyle selectedColor = new POIModuleStyle("POIModule_selectedColor", InfosType.Color, "Couleur d'un point sélectionné");
    public static POIModuleStyle size = new POIModuleStyle("POIModule_size", InfosType.Float, "Taille des points, en mètres");
}

/// <summary>
/// Affiche les points d'intérêt : un cube posé sur le terrain à la position de chaque point.
/// </summary>
public class POIModule : MapObjectModule<Point>
{
    protected override GameObject CreateObject(Point pPoint)
    {
        // Metres times the coordinate system's scale give world units: a size of 10 with a scale
        // of 0.1 makes a cube 1 unit wide.
        float lSize = StyleFor(pPoint, POIModuleStyle.size).GetFloat(POIModuleStyle.size) * BaseApplication.GetInstance().CoordSystem.Scale;
        GameObject lGo = GameObject.CreatePrimitive(PrimitiveType.Cube);
        lGo.transform.localScale = Vector3.one * lSize;
        // Raised by half its size, so the cube's base rests on the terrain point instead of
        // sinking halfway into it.
        lGo.transform.position = pPoint.Position + Vector3.up * lSize * 0.5f;
        return lGo;
    }

    protected override void SetLook(Point pPoint, bool pSelected)
    {
        POIModuleStyle lKey = pSelected ? POIModuleStyle.selectedColor : POIModuleStyle.color;
        pPoint.gameObject.GetComponent<Renderer>().material.color = StyleFor(pPoint, lKey).GetColor(lKey);
    }
}
