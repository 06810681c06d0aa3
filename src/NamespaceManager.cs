using System;
using System.Collections.Generic;


/// <summary>
/// Stack of key-to-value scopes. Lookups run from the innermost scope outward, so an inner entry
/// hides an outer one.
/// </summary>
internal sealed class NamespaceManager
{
    private readonly Stack<Dictionary<string, string>> prefixStack = new Stack<Dictionary<string, string>>();

    public NamespaceManager()
    {
        Reset();
    }

    public void Reset()
    {
        // Each call pushes a new base scope with two preset entries; ClearAndReset empties the
        // stack first.
        PushScope();
        AddToCurrentScope(StringLookup.ResolveString(674333732), StringLookup.ResolveString(674335392));
        AddToCurrentScope(StringLookup.ResolveString(674335300), StringLookup.ResolveString(674335346));
    }

    public void PushScope()
    {
        this.prefixStack.Push(new Dictionary<string, string>());
    }   
    
    public void PopScope()
    {
        prefixStack.Pop();
    }

    public void AddToCurrentScope(string key, string value)
    {
        Dictionary<string, string> current = prefixStack.Peek();
        // Add throws when the key already exists in this scope; shadowing needs a new scope.
        current.Add(key, value);
    }
    
    public string FindValue(string key)
    {
        foreach (Dictionary<string, string> scope in prefixStack)
        {
            if (scope.Count <= 0)
            {
                continue;
            }                
            
            if (scope.ContainsKey(key))
            {
                return scope[key];
            }
        }
        // Empty string, not null, means no scope holds the key.
        return String.Empty;
    }

    public string GetRootValue()
    {
        // The root value is stored under the empty key.
        return this.FindValue(String.Empty);
    }

    public void ClearAndReset()
    {
        this.prefixStack.Clear();
        Reset();
    }
}
