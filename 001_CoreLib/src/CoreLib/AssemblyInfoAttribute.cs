/*
 * Declares an attribute that takes one string argument and keeps nothing.
 */
using System;

namespace CoreLib
{
    using System;

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
