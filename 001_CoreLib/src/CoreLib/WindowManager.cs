/*
 * Defines WindowSet, which reports through four events and exposes a count, a
 * CancellationTokenSource, a batch Task and the last status message, plus a static MailKit SMTP
 * client slot.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Controller;

namespace CoreLib;

public interface WindowSet
{
    event CommandSettings PublishGroup;
    event LineEventArgs QuoteDrive;
    event PathSettings NavigateControl;
    event StreamSerializer AllocateFile;

    int Count { get; }
    /// <summary>
    /// Cancelling through this source signals only those operations that were handed its token.
    /// </summary>
    CancellationTokenSource CancelToken { get; }
    Task BatchTask { get; }
    string LastStatusMessage { get; }
}

internal sealed class WindowSettings
{
    internal static MailKit.Net.Smtp.SmtpClient colorInstance;
}
