/*
 * Callback delegate that receives an Exception and returns nothing.
 */
using System;

namespace CoreLib
{
    public delegate void DiskLayout(Exception ex);
}
