/*
 * Two choices, with OptIn as 0 and OptOut as 1, so OptIn is the default value.
 */
using System.Net.NetworkInformation;
using Seldevel.Common;

namespace MetaUI;

public enum MemberInclusion
{
    OptIn,
    OptOut
}
