using System;

namespace MetaUI;

/// <summary>
/// Leaves a member out of the settings tree.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class MetaSettingIgnoreAttribute : Attribute
{
}

/// <summary>
/// Says which members of a class the settings tree takes: OptIn (the default) takes only the
/// [Setting] properties, OptOut every public property but the [MetaSettingIgnore] ones.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MetaSettingOptionAttribute : Attribute
{
    public MetaSettingOptionAttribute(MemberInclusion inclusion)
    {
        Inclusion = inclusion;
    }

    public MemberInclusion Inclusion { get; }
}
