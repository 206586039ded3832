/*
 * Declares the style keys and an empty set of data keys for a list menu, then the menu itself. The
 * menu shows a node's children as items, each built from the child's menu item template. Two
 * static caches keyed by node URL outlive menu instances. On close, the items are moved to
 * MenuMgr.Trash and stored, along with the list's scroll position. The next Init for that URL
 * reparents the stored items instead of building them again. Init must run before the other
 * methods, and OnClose destroys the menu object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/**
* Style:
  "SimpleListMenu": {
    "SimpleListMenu_background_color": "#FFFFFFFF",//couleur de fond
    "SimpleListMenu_text_color": "#000000FF"//couleur du titre
  },
*/
public class SimpleListMenuStyle : InfosEnum
{
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "SimpleListMenu";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Main;
    }

    public SimpleListMenuStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// The key strings match the JSON names in the style description above the class.
    /// </summary>
    public static SimpleListMenuStyle BackgroundColor = new SimpleListMenuStyle("SimpleListMenu_background_color", InfosType.Color, "Couleur de fond");
    public static SimpleListMenuStyle TextColor = new SimpleListMenuStyle("SimpleListMenu_text_color", InfosType.Color, "Couleur du titre");
}

public class SimpleListMenuData : InfosEnum
{
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Data;
    }

    public override string GetRefClassName()
    {
        return "SimpleListMenu";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Main;
    }

    public SimpleListMenuData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
}

/// <summary>
/// Menu par défaut : liste les enfants du noeud avec leur template de menu item.
/// Garde la position de la liste par URL et les items construits pour les réutiliser.
/// </summary>
public class SimpleListMenu : MonoBehaviour, IMenu<SimpleListMenuStyle, SimpleListMenuData>
{
    static Dictionary<string, Vector2> sSavedPositions = new Dictionary<string, Vector2>();                          // position de la liste par URL
    /// <summary>
    /// Init removes the entry it reuses, so one stored list is handed to one menu at a time.
    /// </summary>
    static Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>> sStock = new Dictionary<string, List<IMenu<InfosEnum, InfosEnum>>>();   // items construits par URL

    RectTransform mContent;
    List<IMenu<InfosEnum, InfosEnum>> mItems;

    public DataNode CurrentData { get; set; }
    public RectTransform RectTr { get; private set; }
    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public static void ClearSavePosition()
    {
        sSavedPositions.Clear();
    }

    public static void ClearStock()
    {
        foreach (List<IMenu<InfosEnum, InfosEnum>> lItems in sStock.Values)
        {
            foreach (IMenu<InfosEnum, InfosEnum> lItem in lItems)
            {
                // Destroys every stored item's GameObject through its RectTr, then empties the
                // cache.
                Destroy(lItem.RectTr.gameObject);
            }
        }
        sStock.Clear();
    }

    public void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        // The two equal offsets shift the menu 500 units to the left without changing its size;
        // this is the start position of the OnOpen slide.
        RectTr.SetParent(pParent);
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        // SetParent is called here with world position kept, so the scale is reset to one.
        RectTr.localScale = Vector3.one;

        GetComponent<Image>().color = pStyle.GetColor(SimpleListMenuStyle.BackgroundColor);
        Text lTitle = transform.Find("Title").GetComponent<Text>();
        lTitle.text = pData.Name;
        lTitle.color = pStyle.GetColor(SimpleListMenuStyle.TextColor);

        mContent = transform.Find("List/Content").GetComponent<RectTransform>();
        // Reused items keep their stored order and are not rebuilt from pData.Children, so
        // children added or removed since the last close are not reflected.
        if (sStock.TryGetValue(pData.Url, out mItems))
        {
            // réutilise les items déjà construits
            sStock.Remove(pData.Url);
            foreach (IMenu<InfosEnum, InfosEnum> lItem in mItems)
            {
                lItem.RectTr.SetParent(mContent, false);
            }
        }
        else
        {
            mItems = new List<IMenu<InfosEnum, InfosEnum>>();
            foreach (DataNode lChild in pData.Children)
            {
                mItems.Add(CreateItem(lChild));
            }
        }

        Vector2 lPosition;
        if (sSavedPositions.TryGetValue(pData.Url, out lPosition))
        {
            // Restores the scroll position saved by the last OnClose for this URL.
            mContent.anchoredPosition = lPosition;
        }

        // The children are registered as a group in the 3D display and then shown. OnClose
        // reverses this: it hides them, then removes the group.
        BaseApplication.GetInstance().Disp3D.AddGroup(CurrentData.Name, CurrentData.Children);
        BaseApplication.GetInstance().Disp3D.ShowData(CurrentData.Children, CurrentData.Name);
    }

    private IMenu<InfosEnum, InfosEnum> CreateItem(DataNode pNode)
    {
        GameObject template;
        IMenu<InfosEnum, InfosEnum> lItem;
        // Each item clicked navigates the menu manager to its own child node, captured by the
        // lambda.
        lItem = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(pNode.Behaviour.MenuItemTemplate, typeof(IMenu<InfosEnum, InfosEnum>), out template);
        if (template.GetComponent<Button>() != null)
        {
            template.GetComponent<Button>().onClick.AddListener(() => BaseApplication.GetInstance().MenuMgr.NavigateTo(pNode));
        }
        lItem.Init(pNode, mContent, pNode.Behaviour.MenuItemStyle);
        // Parented with world position ignored, then scaled to one, so the item fits the content
        // layout.
        template.transform.SetParent(mContent, false);
        template.transform.localScale = Vector3.one;
        return lItem;
    }

    public void Select(DataNode pNode)
    {
        // Forwards to every item whose node is the same reference as pNode.
        foreach (IMenu<InfosEnum, InfosEnum> lItem in mItems)
        {
            if (lItem.CurrentData == pNode)
            {
                lItem.Select(pNode);
            }
        }
    }

    public void Deselect(DataNode pNode)
    {
        foreach (IMenu<InfosEnum, InfosEnum> lItem in mItems)
        {
            if (lItem.CurrentData == pNode)
            {
                lItem.Deselect(pNode);
            }
        }
    }

    /** DEBUT ANIMATIONS **/
    public IEnumerator OnOpen()
    {
        foreach (IMenu<InfosEnum, InfosEnum> lItem in mItems)
        {
            // Item animations run in parallel and are not waited for.
            StartCoroutine(lItem.OnOpen());
        }

        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            // A 0.2 s slide. Lerp clamps lTime above 1, and the assignments after the loop snap to
            // the exact end offsets.
            lTime = (Time.time - lStartTime) / .2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            yield return null;
        }
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;
    }

    public IEnumerator OnClose()
    {
        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            // Same 0.2 s slide in reverse, back to the 500-unit left shift.
            lTime = (Time.time - lStartTime) / .2f;
            RectTr.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            RectTr.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            yield return null;
        }
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);

        BaseApplication.GetInstance().Disp3D.HideData(CurrentData.Children, CurrentData.Name);
        BaseApplication.GetInstance().Disp3D.RemoveGroup(CurrentData.Name, CurrentData.Children);

        // garde la position de la liste et les items pour la prochaine ouverture
        sSavedPositions[CurrentData.Url] = mContent.anchoredPosition;
        foreach (IMenu<InfosEnum, InfosEnum> lItem in mItems)
        {
            // Moving the items under Trash keeps them alive when this menu's GameObject is
            // destroyed.
            lItem.RectTr.SetParent(BaseApplication.GetInstance().MenuMgr.Trash, false);
        }
        sStock[CurrentData.Url] = mItems;

        // Destroy takes effect at the end of the frame, so the coroutine still reaches its last
        // yield.
        Destroy(gameObject);
        yield return null;
    }
    /** FIN ANIMATIONS **/
}
