/*
 * Builds a circuit sheet menu with one list item per child data node. Init runs the base setup,
 * finds the "POIContent" container and calls CreateItem for each child. CreateItem instantiates
 * the item from the node's behaviour template, parents it under that container and sets its height
 * to 60. If a child has a map module, Init also asks that module to show the child. Clicking an
 * item that has a Button makes the application's menu manager navigate to that item's data node.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

using Random = UnityEngine.Random;

public class FicheCircuit : FicheRando,  IMenu<FicheCircuitStyle, FicheCircuitData>
{
    /// <summary>
    /// Container that receives every created item. Init sets it before calling CreateItem, which
    /// relies on it.
    /// </summary>
    RectTransform menuPart;

    /// <summary>
    /// Maps each child node to its created item. Dictionary.Add throws if the same node appears
    /// twice among the children.
    /// </summary>
    Dictionary<DataNode, IMenu<InfosEnum, InfosEnum>> mMenusByData;
    // Menus referenced
    List<IMenu<InfosEnum, InfosEnum>> mItems;   // Les items du menus

    public override void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        // Calling Init again with the node already shown returns here, so the items are not built
        // a second time.
        if (CurrentData == pData)
            return;
        
        base.Init(pData, pParent, pStyle);

        // Transform.Find returns null when there is no child named "POIContent", and GetComponent
        // would then throw.
        menuPart = transform.Find("POIContent").GetComponent<RectTransform>();

        mItems = new List<IMenu<InfosEnum, InfosEnum>>();
        mMenusByData = new Dictionary<DataNode, IMenu<InfosEnum, InfosEnum>>();

        for (int i = 0; i < CurrentData.Children.Count; i++)
        {
            DataNode data = CurrentData.Children[i];
            mMenusByData.Add(data, CreateItem(data));

            // The map object and its module are both optional. A node without them still gets a
            // list item.
            if (data.MapObject != null && data.MapObject.RefModule != null)
                data.MapObject.RefModule.Show(data);
        }

    }

    protected IMenu<InfosEnum, InfosEnum> CreateItem(DataNode pNode)
    {
        GameObject template;
        IMenu<InfosEnum, InfosEnum> lItem;
        // The out parameter gives the GameObject that holds the item, used below for the Button
        // lookup and for parenting.
        lItem = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(pNode.Behaviour.MenuItemTemplate, typeof(IMenu<InfosEnum, InfosEnum>), out template);
        if (template.GetComponent<Button>() != null)
        {
            // The lambda captures lItem, so each button reports its own item. CurrentData is read
            // only at click time, after Init below has set it.
            template.GetComponent<Button>().onClick.AddListener(() => OnItemClick(lItem) );
        }
        lItem.Init(pNode, menuPart, pNode.Behaviour.MenuItemStyle);
        // SetParent keeps world position by default, which can change the local scale. Resetting
        // localScale to one undoes that change.
        template.transform.SetParent(menuPart);
        template.transform.localScale = Vector3.one;
        // Height is fixed at 60 on the vertical axis, and the current anchors are kept.
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
        mItems.Add(lItem);
        return lItem;
    }

    private void OnItemClick(IMenu<InfosEnum, InfosEnum> pItem)
    {
        // The target is the child node that the clicked item was initialised with in CreateItem.
        BaseApplication.GetInstance().MenuMgr.NavigateTo(pItem.CurrentData);
    }


}
