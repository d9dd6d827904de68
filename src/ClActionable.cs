/*
 * Binds each serialized Action entry to methods on the concrete component. RefreshActions looks up
 * each entry's test and action method names by reflection on the runtime type and stores delegates
 * that GetDelegate builds. Initialize starts that binding, so subclasses that override Initialize
 * must call the base version to get bound actions.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

public class ClActionable : MonoBehaviour
{
    [SerializeField]
    public Action[] actions;

    public void RefreshActions() {
        Type clActionableType = GetType();

        foreach (Action action in actions)
        {
            // GetMethod with only a name finds public methods, including ones declared on the
            // subclass, and throws if the name is overloaded. The action method is bound only when
            // the test method is found. An entry whose test name does not resolve keeps whatever
            // delegates it already had.
            MethodInfo testMInfo = clActionableType.GetMethod(action.testName);
            if (testMInfo != null)
            {             
                action.testMethod = GetDelegate(testMInfo, this);              

                MethodInfo actionMInfo = clActionableType.GetMethod(action.actionName);
                if (actionMInfo != null)
                {
                    action.actionMethod = GetDelegate(actionMInfo, this);
                }
            }
        }
    }

    /// <summary>
    /// Builds a delegate type that matches the method's signature. The parameter types become the
    /// type arguments of an Action type for void methods; otherwise the return type is appended
    /// last for a Func type. For example, TrueTest yields Func&lt;bool&gt;. The delegate is bound
    /// to instance.
    /// </summary>
    private Delegate GetDelegate(MethodInfo method, object instance)
    {
        List<Type> typeArguments = new List<Type>();
        foreach (ParameterInfo parameterInfo in method.GetParameters())
        {
            typeArguments.Add(parameterInfo.ParameterType);
        }

        Type delegateType;
        if (method.ReturnType == typeof(void))
        {
            delegateType = Expression.GetActionType(typeArguments.ToArray());
        }
        else
        {
            typeArguments.Add(method.ReturnType);
            delegateType = Expression.GetFuncType(typeArguments.ToArray());
        }

        return Delegate.CreateDelegate(delegateType, instance, method);
    }

    public virtual void Initialize()
    {
        RefreshActions();
    }

    /// <summary>
    /// An unconditional test that an action entry can name when its action should always be
    /// offered.
    /// </summary>
    public bool TrueTest()
    {
        return true;
    }
}
