/*
 * Delegate that, given a session ID, returns an Action accepting a DirectoryType.
 */
using System;
using System.Collections.Concurrent;

namespace CoreLib
{
    public delegate Action<DirectoryType> LineService(String sessionId);
}
