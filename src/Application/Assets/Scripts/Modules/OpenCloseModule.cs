using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Ouverture / fermeture des pistes : télécharge au démarrage chaque flux de ConfigurationManager.GetOpenCloseUrl(),
/// un objet JSON {"identifiant": true | false, ...} (true : ouvert).
/// </summary>
public class OpenCloseModule : PlainModule
{
    private readonly Dictionary<string, bool> mOpenById = new Dictionary<string, bool>();

    public override IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        foreach (string lUrl in ConfigurationManager.GetOpenCloseUrl())
        {
            UnityWebRequest lRequest = UnityWebRequest.Get(lUrl);
            yield return lRequest.SendWebRequest();
            if (lRequest.isHttpError || lRequest.isNetworkError)
            {
                Debug.LogError("erreur lors du chargement des ouvertures/fermetures " + lUrl + " : " + lRequest.error);
                lRequest.Dispose();
                continue;
            }

            JSONNode lNode = JSON.Parse(lRequest.downloadHandler.text);
            lRequest.Dispose();
            foreach (string lId in lNode.Keys)
            {
                mOpenById[lId] = lNode[lId].AsBool;
            }
        }
    }

    /// <summary>
    /// Vrai si l'identifiant est connu ; pOpen dit alors s'il est ouvert
    /// </summary>
    public bool GetInfoIfExists(string pId, out bool pOpen)
    {
        return mOpenById.TryGetValue(pId, out pOpen);
    }
}
