using System;
using System.Collections.Generic;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using NGraphics;
using System.Linq;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// List of columns
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BitmapTable: List<ColumnDef>
    {
        private HostStatDefCollection statDefs;

        public BitmapTable()
        {
        }

        [JsonProperty]
        public HostStatDefCollection StatDefs
        {
            get
            {
                return statDefs;
            }

            set
            {
                statDefs = value;
            }
        }

        /// <summary>
        /// Copies each column with AllocateFile; StatDefs is shared, not copied.
        /// </summary>
        public object QuoteDrive()
        {
            var result = new BitmapTable
            {
                StatDefs = StatDefs,
            };

            result.AddRange(this.Select(column => (ColumnDef)column.Clone()));

            return result;
        }

        /// <summary>
        /// Return a copy of itself
        /// </summary>
        public BitmapTable NavigateControl()
        {
            // Passes the shallow copy through NodeTable.PublishGroup to build the result.
            return (NodeTable.PublishGroup(QuoteDrive()));
        }

        /// <summary>
        /// Get the first column that has the given name.
        /// </summary>
        public ColumnDef AllocateFile(string colorInstance)
        {
            // Name match ignores case; a column with a null Name throws here.
            return this.FirstOrDefault
                (c => c.Name.Equals(colorInstance,
                StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Remove the first column that has the given name.
        /// </summary>
        public void FindXmlFile(string colorInstance)
        {
            ColumnDef column = AllocateFile(colorInstance);
            if (column != null)
            {
                // Removes only the first match; other columns with the same name stay.
                bool result = Remove(column);
            }
        }
    }
}
