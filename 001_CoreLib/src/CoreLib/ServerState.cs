/*
 * Defines SolutionAttribute, which returns or accepts ISquad, ISquadSession, ISquadSummary and
 * ISquadSummaryEntry objects, mostly keyed by int or string. It also declares a static MailKit
 * transfer progress slot and a delegate taking a host and a hop number.
 */
using Seldevel.Persistence;

namespace CoreLib;

public interface SolutionAttribute
{
    ISquad[] PublishGroup();
    void QuoteDrive(int colorInstance);
    void NavigateControl(ISquad colorInstance);
    ISquad AllocateFile(string colorInstance);
    ISquadSession[] FindXmlFile(int colorInstance);
    void DisableDatabase(ISquadSession colorInstance);
    void UncheckPane(int colorInstance);
    /// <summary>
    /// This overloads UncheckPane(int) with a string and an int; the argument types at the call
    /// site pick which overload runs.
    /// </summary>
    void UncheckPane(string colorInstance, int nextAddress);
    void QuoteBookmark(ISquadSummary colorInstance);
    void UnregisterPlugin(ISquadSummaryEntry colorInstance);
    void FindAssistant(int colorInstance);
    void CloseComponent(int colorInstance);
    /// <summary>
    /// Like UncheckPane, CloseComponent has a one-int form and a three-argument form, chosen by the
    /// arguments passed.
    /// </summary>
    void CloseComponent(int colorInstance, string nextAddress, int rootNode);
    ISquadSummary[] ClearMenuItem(int colorInstance);
    void SearchBookmark(string colorInstance);
}

internal sealed class SolutionEditor
{
    internal static MailKit.ITransferProgress colorInstance;
}

public delegate void SolutionStack(Seldevel.Model.IHost host, int hop);
