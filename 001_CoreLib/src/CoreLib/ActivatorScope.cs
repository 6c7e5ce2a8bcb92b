/*
 * Delegate that turns a NumericColumn sender and a DirectoryStack row into a string.
 */
using Seldevel.ExceptionManagement;

using Seldevel.Model;
using MagHubClient;

namespace CoreLib
{
    public delegate string ActivatorScope(NumericColumn sender, DirectoryStack row);
}
