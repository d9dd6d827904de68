using System;

/// <summary>
/// One entry of an action menu: the names of its test and action methods, bound to delegates by
/// ClActionable.RefreshActions.
/// </summary>
[Serializable]
public class Action
{
    public string testName;
    public string actionName;
    [NonSerialized]
    public Delegate testMethod;
    [NonSerialized]
    public Delegate actionMethod;

    public Action(string testName, string actionName)
    {
        this.testName = testName;
        this.actionName = actionName;
    }
}
