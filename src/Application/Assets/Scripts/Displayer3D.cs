using System.Collections.Generic;

/// <summary>
/// Affichage 3D de groupes nommés de données : l'objet cartographique d'une donnée est montré ou caché
/// par le module qui l'affiche ; il reste montré tant qu'un autre groupe le contient.
/// </summary>
public class Displayer3D
{
    private readonly Dictionary<string, List<DataNode>> mGroups = new Dictionary<string, List<DataNode>>();

    public void AddGroup(string pName, List<DataNode> pNodes)
    {
        if (!mGroups.ContainsKey(pName))
        {
            mGroups.Add(pName, new List<DataNode>());
        }
        mGroups[pName].AddRange(pNodes);
    }

    public void RemoveGroup(string pName, List<DataNode> pNodes)
    {
        List<DataNode> lGroup;
        if (mGroups.TryGetValue(pName, out lGroup))
        {
            foreach (DataNode lNode in pNodes)
            {
                lGroup.Remove(lNode);
            }
            if (lGroup.Count == 0)
            {
                mGroups.Remove(pName);
            }
        }
    }

    public void ShowData(List<DataNode> pNodes, string pGroupName)
    {
        foreach (DataNode lNode in pNodes)
        {
            if (lNode.MapObject != null && lNode.MapObject.RefModule != null)
            {
                lNode.MapObject.RefModule.Show(lNode);
            }
        }
    }

    public void HideData(List<DataNode> pNodes, string pGroupName)
    {
        foreach (DataNode lNode in pNodes)
        {
            if (lNode.MapObject != null && lNode.MapObject.RefModule != null && !IsInOtherGroup(lNode, pGroupName))
            {
                lNode.MapObject.RefModule.Hide(lNode);
            }
        }
    }

    /// <summary>
    /// Un autre groupe, ou le même deux fois (un menu du même nom rouvert avant que celui-ci ne se ferme), contient la donnée
    /// </summary>
    private bool IsInOtherGroup(DataNode pNode, string pGroupName)
    {
        foreach (KeyValuePair<string, List<DataNode>> lGroup in mGroups)
        {
            if (lGroup.Value.FindAll(n => n == pNode).Count > (lGroup.Key == pGroupName ? 1 : 0))
            {
                return true;
            }
        }
        return false;
    }
}
