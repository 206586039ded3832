using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marqueur "Vous êtes ici" : posé sur le terrain à la position de la borne (ConfigurationManager.TabCoord),
/// tourné vers la caméra.
/// </summary>
public class YouAreHerePOI : PlainModule
{
    public override IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        BaseApplication lApp = BaseApplication.GetInstance();
        transform.position = lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(ConfigurationManager.TabCoord));
        gameObject.AddComponent<LookAt>().freezeXRotation = true;
        yield return null;
    }
}
