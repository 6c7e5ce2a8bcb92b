/*
 * Interface for storing and retrieving a FunctionQueue, plus a parameterless call and an
 * enumeration of BookmarkInfo items exposed through AllocateFile.
 */
using System.Collections.Generic;
using Seldevel.ExceptionManagement;
using System.Collections.Concurrent;

namespace CoreLib
{
    public interface ClientCollection
    {
        void PublishGroup(FunctionQueue colorInstance);
        FunctionQueue QuoteDrive();
        void NavigateControl();

        IEnumerable<BookmarkInfo> AllocateFile { get; }

    }
}
