/*
 * Keeps a byte array, exposed unchanged, and a list of handlers that Execute runs in order,
 * collecting failures instead of stopping.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CoreLib
{
    public class MenuItemTable
    {
        private readonly byte[] zipData;
        private readonly List<Action> handlers = new List<Action>();

        public MenuItemTable(byte[] zipData, IEnumerable<Action> handlers)
        {
            this.zipData = zipData;
            // The handlers are copied at construction, so later changes to the source sequence
            // have no effect.
            this.handlers.AddRange(handlers);
        }

        public byte[] ZipData => zipData;

        public void Execute()
        {
            var exs = new List<Exception>();

            foreach(var handler in handlers)
            {
                try { handler(); }
                catch (Exception e)
                {
                    exs.Add(e);
                }
            }

            // One failure is thrown as is. Several are wrapped in an AggregateException in handler
            // order. With none, Execute returns normally.
            if (exs.Count == 1)
                throw exs.First();

            if (exs.Any())
                throw new AggregateException(exs);
        }
    }
}
