/*
 * Extension that is true when the exception is a T. Otherwise it is true when
 * StoreOptions.PublishGroup returns an object whose PublishGroup<T> matches T.
 */
using System;

namespace CoreLib
{
    public static class MenuInvoker
    {
        public static bool PublishGroup<T>(this Exception exception)
            where T : Exception
        {
            if (exception is T)
                return true;

            if (StoreOptions.PublishGroup(exception) != null)
            {
                return StoreOptions.PublishGroup(exception).PublishGroup<T>();
            }
            else
            {
                return false;
            }
        }
    }
}
