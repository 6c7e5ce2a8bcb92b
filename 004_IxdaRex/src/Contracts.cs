/*
 * Shared contracts for the namespace: awaitable and plain callback delegates, a downloader that
 * raises progress and completion events, an alert-log view model, a read-only view of a process's
 * network connection, and small level and state enums. Nothing here has behaviour; implementers
 * supply all logic.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxdaRex
{
    /// <summary>
    /// Returns a Task, so whoever raises it can await each handler.
    /// </summary>
    public delegate Task ExceptionBundleHandler(Seldevel.ExceptionManagement.ExceptionBundle exBundle);

    public delegate void VoidHandler();

    public delegate void CollectionChangedHandler<T>(NotifyCollectionChangedAction action, IList<T> items);

    public interface IDownloader
    {
        Uri Uri { get; }

        Task<FileInfo> DownloadAsync(string path);

        /// <summary>
        /// Uses the DialogResolver delegate type, while Completed carries no arguments.
        /// </summary>
        event DialogResolver ProgressChanged;

        event VoidHandler Completed;
    }

    public interface IAlertLogViewModel
    {
        IEnumerable<IxdaRex.WPF.Alerts.AlertLogEntryModel> LogEntries { get; }

        IClosable ClosableParent { get; set; }

        ICommand CancelCommand { get; }
    }

    public interface IProcessConnection
    {
        int ProcessID { get; }

        string ProcessName { get; }

        string Host { get; }

        IPAddress IP { get; }

        DateTime LastUse { get; }

        ProtocolType Protocol { get; }

        MethodProvider Tag { get; }
    }

    public enum ChoiceLevel
    {
        /// <summary>
        /// Low is 0, so default(ChoiceLevel) is Low.
        /// </summary>
        Low = 0,
        Medium = 1,
        High = 2,
    }

    public enum StageLevel
    {
        /// <summary>
        /// Unlike ChoiceLevel, zero is None here, so default(StageLevel) means no level at all.
        /// </summary>
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4,
    }

    public enum ToggleState
    {
        Off = 0,
        On = 1,
        /// <summary>
        /// Mixed is a third value beyond a plain on/off.
        /// </summary>
        Mixed = 2,
    }

    public enum EmailTemplateType
    {
        Text = 0,
        Html = 1,
    }
}
