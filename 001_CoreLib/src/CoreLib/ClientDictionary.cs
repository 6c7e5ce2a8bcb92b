/*
 * Casts an object to a delegate taking a SessionPersistenceMode; a null input stays null.
 */
using System;
using Seldevel.ScriptedDOMPage;
using Seldevel.Persistence;

namespace CoreLib
{
  sealed class ClientDictionary
  {
    internal static Action<SessionPersistenceMode> PublishGroup(Object colorInstance) => (Action<SessionPersistenceMode>)colorInstance;
  }
}
