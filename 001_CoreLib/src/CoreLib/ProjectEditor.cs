/*
 * Delegate reporting missing route IDs, failed loads, a deletion count and deletion exceptions.
 */
using System;

namespace CoreLib
{
    public delegate void ProjectEditor(int[] missingRouteDbIDs, int[] failedSampleSetIDLoads, int deletedSampleSetCount,
        Exception[] deletionExceptions);
}
