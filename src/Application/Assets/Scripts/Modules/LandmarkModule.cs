using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LandmarkModule : MonoBehaviour, IModule
{
    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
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
