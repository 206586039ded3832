using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marqueur "Vous êtes ici" : posé sur le terrain à la position de la borne (ConfigurationManager.TabCoord),
/// tourné vers la caméra.
/// </summary>
public class YouAreHerePOI : MonoBehaviour, IModule
{
    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        BaseApplication lApp = BaseApplication.GetInstance();
        transform.position = lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(ConfigurationManager.TabCoord));
        gameObject.AddComponent<LookAt>().freezeXRotation = true;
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
    }

    public void UpdateLanguage()
    {
    }
}
