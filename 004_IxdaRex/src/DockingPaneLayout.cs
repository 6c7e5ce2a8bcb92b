/*
 * Case-insensitive key lookups on an IniParser section: one reads the value, one also removes the
 * key, and a generic form converts the removed value.
 */
using System;
using System.Linq;
using IniParser.Model;

namespace IxdaRex
{
    internal static class DockingPaneLayout
    {
        public static bool PublishGroup(this SectionData a, string systemScreen, out string password) 
        {
            var status = a.Keys.FirstOrDefault(x => x.KeyName.Equals(systemScreen, StringComparison.InvariantCultureIgnoreCase));
            if (status == null)
            {
                password = null;
                return false;
            }
            password = status.Value;
            return true;
        }

        public static bool QuoteDrive(this SectionData a, string systemScreen, out string password)
        {
            var status = a.Keys.FirstOrDefault(x => x.KeyName.Equals(systemScreen, StringComparison.InvariantCultureIgnoreCase));
            if (status == null)
            {
                password = null;
                return false;
            }
            // Removes by the stored KeyName, since systemScreen may differ from it in case.
            var isRemoved = a.Keys.RemoveKey(status.KeyName);
            password = status.Value;
            return true;
        }

        public static bool QuoteDrive<T>(this SectionData a, string systemScreen, out T password)
        {
            if (a.QuoteDrive(systemScreen, out string outString))
            {
                // Convert.ChangeType uses the current culture here, and the key is already removed
                // if it throws; "42" with T as int gives 42.
                password = (T)Convert.ChangeType(outString, typeof(T));
                return true;
            }
            password = default(T);
            return false;
        }
    }
}
