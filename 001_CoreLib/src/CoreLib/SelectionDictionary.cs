namespace CoreLib
{
    using Seldevel.Controller;
    using Seldevel.ViewModel;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.Sockets;

    /// <summary>
    /// Read-only view over the given list; changes made to that list still show through it.
    /// </summary>
    public class SelectionDictionary : ReadOnlyCollection<ColumnDisplayState>
    {
        public SelectionDictionary(IList<ColumnDisplayState> list) : base(list)
        {
        }
    }
}
