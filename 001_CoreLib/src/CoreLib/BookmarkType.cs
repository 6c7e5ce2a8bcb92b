/*
 * Joins two strings; a null operand counts as empty, so null + "x" gives "x".
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
  sealed class BookmarkType
  {
    internal static String PublishGroup(String colorInstance, String nextAddress) => colorInstance + nextAddress;
  }
}
