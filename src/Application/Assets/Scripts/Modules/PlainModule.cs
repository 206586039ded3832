/*
 * Gives a module every IModule call with no work of its own: Setup yields one frame, activation
 * toggles the GameObject, SetMode reports success and the update calls do nothing. Only Setup is
 * virtual, so subclasses can change nothing else.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A module that sets up and activates its GameObject, and nothing more.
/// </summary>
public class PlainModule : MonoBehaviour, IModule
{
    public virtual IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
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

public class Object3DModule : PlainModule { }
public class LandmarkModule : PlainModule { }
public class POVModule : PlainModule { }
public class WebcamModule : PlainModule { }
public class PDFModule : PlainModule { }
