/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to Exception.
 */
using System;

namespace CoreLib
{
    public class AspectLayout : Exception
    {
        public AspectLayout()
        {
        }

        public AspectLayout(string message) : base(message)
        {
        }

        public AspectLayout(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
