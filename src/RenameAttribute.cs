using System;

/// <summary>
/// Shows a field in the inspector under another name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RenameAttribute : Attribute
{
    public readonly string NewName;

    public RenameAttribute(string name)
    {
        NewName = name;
    }
}
