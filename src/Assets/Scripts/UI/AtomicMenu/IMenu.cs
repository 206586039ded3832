using System.Collections;
using UnityEngine;

/// <summary>
/// A menu or a menu item made from a DataNode with its Style. Covariant so that every template reads as IMenu&lt;InfosEnum, InfosEnum&gt;.
/// </summary>
public interface IMenu<out TStyle, out TData> where TStyle : InfosEnum where TData : InfosEnum
{
    DataNode CurrentData { get; set; }
    RectTransform RectTr { get; }
    bool IsPopup { get; }
    bool IsSelected { get; set; }

    void Init(DataNode pData, Transform pParent, Style pStyle);
    void Select(DataNode pNode);
    void Deselect(DataNode pNode);
    IEnumerator OnOpen();
    IEnumerator OnClose();
}
