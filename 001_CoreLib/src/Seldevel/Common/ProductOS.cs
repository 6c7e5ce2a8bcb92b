/*
 * Platform codes fixed at 0 to 4, with NotSpecified as 0.
 */
namespace Seldevel.Common;

public enum ProductOS
{
    NotSpecified = 0,
    Windows = 1,
    Mac = 2,
    iOS = 3,
    Android = 4
}
