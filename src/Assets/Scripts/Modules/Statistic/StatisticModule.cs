/*
 * Appends one semicolon-separated line per user action to a daily text file in a Stats folder two
 * levels above the streaming assets path. Setup must run first so the folder exists. The three
 * public register methods differ only in the action label they pass to the shared writer.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

public class StatisticModule : MonoBehaviour, IModule
{
    private string urlPrefix;
	
    // Use this for initialization
    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        // One call is enough because only the file name changes with the day, and CreateDirectory
        // does nothing if the folder exists.
        Directory.CreateDirectory(Path.GetDirectoryName(GetFilePath()));
		yield break;
    }

    public void UpdateModule()
    {
        return;
    }

    public void Activate()
    {
        return;
    }

    public void Deactivate()
    {
        return;
    }
	
	public bool SetMode(int pMode)
    {
        return true;
    }

    public void RegisterConsultation(string url)
    {
        RegisterUserAction(url, "consultation");
    }

    public void RegisterSimulation(string url)
    {
        RegisterUserAction(url, "simulation");
    }

    public void SendInfo(string url)
    {
        RegisterUserAction(url, "mail");
    }

    private void RegisterUserAction(string url,string actionTypeIdentifier)
    {
        // If the URL has no node, these fields stay empty and the line still has six fields.
        string distantName = "";
        DataNode dn = DataManager.GetInstance().GetNode(url);
        string nid="";
        string drupalId = "";
        if (dn != null)
        {
            distantName = dn.Name;
            nid = dn.Id;
            drupalId =(string) dn.ContentNode["id"];
        }
        string line = DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss") + ";" + nid + ";" + drupalId + ";" + url + ";"+actionTypeIdentifier+";"+ distantName ;

        // Append mode creates the day's file if it is missing. The writer is closed after each
        // line.
        using (StreamWriter sw = new StreamWriter(GetFilePath(), true))
        {
            sw.WriteLine(line);
        }
    }

    private string GetFilePath()
    {
        // The current date in the name starts a new file each day.
        return Path.Combine(Application.streamingAssetsPath, "../../Stats/stats_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
    }

    public void UpdateLanguage()
    {
        return;
    }
}
