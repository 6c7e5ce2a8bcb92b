/*
 * Casts an object to ClientEventArgs, throwing InvalidCastException on a mismatch.
 */
using System;

namespace CoreLib
{
  sealed class EditorEditor
  {
    internal static ClientEventArgs PublishGroup(Object colorInstance) => (ClientEventArgs)colorInstance;
  }
}
