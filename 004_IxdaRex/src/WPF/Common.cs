/*
 * Named ObservableCollection types holding ISummaryDetails and ISquad items.
 */
using System.Collections.ObjectModel;
using Seldevel.Model;

namespace IxdaRex.WPF
{
    public class SummaryItemList : ObservableCollection<ISummaryDetails> { }

    public class SquadItemList : ObservableCollection<Seldevel.Persistence.ISquad> { }
}
