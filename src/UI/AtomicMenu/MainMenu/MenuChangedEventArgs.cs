using System;
using UnityEngine;

/// <summary>
/// EventArgs when Menu changed.
/// </summary>
public class MenuChangedEventArgs : EventArgs
{
    /// <summary>
    /// Menu where currently is the user.
    /// </summary>
    public readonly DataNode NewNode;

    /// <summary>
    /// Menu where the user was previously.
    /// </summary>
    public readonly DataNode PreviousNode;

    /// <param name="pNew">Current menu</param>
    /// <param name="pPrevious">Previous menu</param>
    public MenuChangedEventArgs(DataNode pNew, DataNode pPrevious)
    {
        NewNode = pNew;
        PreviousNode = pPrevious;
    }
}
