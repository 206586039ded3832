using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A module set up by BaseApplication: it is set up with its style and the data, then activated.
/// </summary>
public interface IModule
{
    IEnumerator Setup(Style pStyle, List<DataNode> pNode = null);
    void Activate();
    void Deactivate();
    bool SetMode(int pMode);
    void UpdateModule();
    void UpdateLanguage();
}
