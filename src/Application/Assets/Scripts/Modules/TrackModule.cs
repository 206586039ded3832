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
/// Affiche les tracés : une ligne par tracé, dans une boîte de collision qui englobe ses points.
/// </summary>
public class TrackModule : MapObjectModule<Track>
{
    protected override GameObject CreateObject(Track pTrack)
    {
        GameObject lGo = CreateBoxOver(pTrack.Points);
        LineRenderer lLine = lGo.AddComponent<LineRenderer>();
        lLine.material = new Material(Shader.Find("Sprites/Default"));
        lLine.widthMultiplier = StyleFor(pTrack, TrackStyle.width).GetFloat(TrackStyle.width) * BaseApplication.GetInstance().CoordSystem.Scale;
        lLine.positionCount = pTrack.Points.Count;
        lLine.SetPositions(pTrack.Points.ToArray());
        return lGo;
    }

    protected override void SetLook(Track pTrack, bool pSelected)
    {
        TrackStyle lKey = pSelected ? TrackStyle.selectedColor : TrackStyle.color;
        pTrack.gameObject.GetComponent<Renderer>().material.color = StyleFor(pTrack, lKey).GetColor(lKey);
    }
}
