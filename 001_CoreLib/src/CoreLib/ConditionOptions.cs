/*
 * Reports whether two ControlElementSize values compare equal using the == operator.
 */
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class ConditionOptions
  {
    internal static bool PublishGroup(ControlElementSize colorInstance, ControlElementSize nextAddress) => colorInstance == nextAddress;
  }
}
