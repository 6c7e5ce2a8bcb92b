/*
 * Exception type built only with an empty message and no inner exception.
 */
using System;

namespace Seldevel.ExceptionManagement
{
    public class EmptySupportException : Exception
    {
        public EmptySupportException() : base(String.Empty) { }
    }
}
