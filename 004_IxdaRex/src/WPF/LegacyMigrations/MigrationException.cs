/*
 * An AggregateException for failures while saving migrated settings, built either with a fixed
 * message and no inner exceptions or from a sequence of inner exceptions.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex.WPF.LegacyMigrations
{
    public class MigrationException : AggregateException
    {
        public MigrationException() : base("One or more errors occurred while saving the migrated settings.")
        {
        }

        public MigrationException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }
    }
}
