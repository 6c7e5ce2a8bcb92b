/*
 * Base for commands that run through ClearMenuItem. It checks the count from FindXmlFile, then
 * returns PcitureSettings.PublishGroup for the shared connection.
 */
using System;

namespace CoreLib
{
    public abstract class DiskOptions : FormQueue
    {
        protected DiskOptions()
        {
        }

        public int ClearMenuItem()
        {
            var fileFormat = FindXmlFile();
            // Any result below 1, such as 0, throws, with a message naming the concrete type and
            // the count.
            if (fileFormat < 1)
            {
                throw new Exception(string.Format(ViewTree.PublishGroup(28693), GetType().Name, fileFormat));
            }
            return PcitureSettings.PublishGroup(connection);
        }
    }
}
