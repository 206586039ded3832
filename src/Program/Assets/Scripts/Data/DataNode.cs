/*
 * Wraps one item described by JSON. The constructor stores the id, URL and node, and takes the
 * name from the node's name field when none is given. It builds a Behavior from the behaviour
 * entry, or from null, and gathers child names to hide from two ignore lists. Children are
 * attached later through AddChild, and assigning MapObject links that object back to this node.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// This class represent an object in the application.
/// Most information are retrieved from the JSON file.
/// </summary>
public class DataNode
{
    private const string cTypeKey = "type";
    private const string cIgnoreMenu3DKey = "ignoremenu3D";
    private const string cIgnoreRepresentation3D = "ignorerepresentation3D";
    private const string cBehaviourKey = "behaviour";
    private const string cContentKey = "content";
    private const string cFunctionsKey = "functions";
    private const string cNameKey = "nom";

    private MapObject mMapObj;

    public List<DataNode> Children { get; } = new List<DataNode>();
    public List<string> IgnoreDisplay3DChildren { get; } = new List<string>();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pId">string id</param>
    /// <param name="pURL">string URL</param>
    /// <param name="pNode">JSON object</param>
    /// <param name="pName">string name</param>
    public DataNode(string pId, string pURL, JSONNode pNode, string pName)
    {
        this.Id = pId;
        this.Url = pURL;
        this.JSONNode = pNode;
        this.Name = pName;
        // The node's name is used only when pName is null or empty; for example, pName "" and a
        // node holding "nom":"A" give Name "A".
        if (string.IsNullOrEmpty(this.Name) && pNode != null && pNode[cNameKey] != null)
        {
            this.Name = pNode[cNameKey].Value;
        }

        // This replaces the list made by the property initializer, so Children always starts empty
        // here.
        this.Children = new List<DataNode>();

        if (this.JSONNode != null && this.JSONNode[cBehaviourKey] != null)
        {
            this.Behaviour = new Behavior(this.JSONNode[cBehaviourKey], this);
        }
        else
        {
            // A Behavior is created even without a behaviour entry, so Behaviour is never null
            // after this constructor; the protected constructor leaves it null.
            this.Behaviour = new Behavior(null, this);
        }

        if (pNode != null)
        {
            //ignore les representations 3D des enfants
            if (pNode[cIgnoreMenu3DKey] != null)
            {
                // Both ignore keys append to the same list, so a name listed under both appears
                // twice.
                for (int i = 0; i < pNode[cIgnoreMenu3DKey].Count; i++)
                {
                    this.IgnoreDisplay3DChildren.Add(pNode[cIgnoreMenu3DKey][i].Value);
                }
            }

            if (pNode[cIgnoreRepresentation3D] != null)
            {
                for (int i = 0; i < pNode[cIgnoreRepresentation3D].Count; i++)
                {
                    this.IgnoreDisplay3DChildren.Add(pNode[cIgnoreRepresentation3D][i].Value);
                }
            }
        }
    }

    /// <summary>
    /// For testing purpose
    /// </summary>
    protected DataNode()
    {
    }

    /// <summary>
    /// Id
    /// </summary>
    public string Id { get; private set; }

    public string Name { get; private set; }

    /// <summary>
    /// URL
    /// </summary>
    public string Url { get; private set; }
    /// <summary>
    /// Behaviour
    /// </summary>
    public Behavior Behaviour { get; private set; }
    /// <summary>
    /// Content
    /// </summary>
    public JSONNode JSONNode { get; private set; }

    public JSONNode ContentNode
    {
        get
        {
            // Without a content entry the whole node is returned, so callers always receive a
            // node.
            if (this.JSONNode[cContentKey] != null)
            {
                return this.JSONNode[cContentKey];
            }
            else
            {
                return JSONNode;
            }
        }
    }

    public JSONNode FunctionNode
    {
        get
        {
            if (this.JSONNode[cFunctionsKey] != null)
            {
                return this.JSONNode[cFunctionsKey];
            }
            else
            {
                return JSONNode;
            }
        }
    }

    public bool IsALeaf()
    {
        // A URL ending in "/" marks a node that can hold children; "a/b/" is not a leaf,
        // "a/b.json" is.
        return !this.Url.EndsWith("/");
    }

    public MapObject MapObject
    {

        get { return this.mMapObj; }
        set
        {
            this.mMapObj = value;
            if (this.mMapObj != null)
            {
                // This back-reference lets the map object reach its data; setting null leaves the
                // previous object's Data pointing here.
                this.mMapObj.Data = this;
            }
        }

    }

    public void AddChild(DataNode pNode)
    {
        // Children keep the order of AddChild calls, and duplicates are not filtered.
        this.Children.Add(pNode);
    }

}
