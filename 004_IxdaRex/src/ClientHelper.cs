/*
 * Supplies fixed sample data for an alert log view. LogEntries returns one failed-condition entry
 * stamped a day before the current UTC time for a sample session label. CancelCommand and
 * ClosableParent only store what is assigned.
 */
using System;
using System.Collections.Generic;
using IxdaRex.WPF.Alerts;
using Seldevel.Alerts;
using AlertLogEntryModel = IxdaRex.WPF.Alerts.AlertLogEntryModel;
using System.Collections;
using System.Windows.Input;

namespace IxdaRex
{
    /// <summary>
    /// Sample designtime data for the ViewModel
    /// </summary>
    public class ClientHelper : IAlertLogViewModel
    {
        ICommand _OnCancel;

        public ICommand CancelCommand
        {
            get { return _OnCancel; }
            set { _OnCancel = value; }
        }

        public IClosable ClosableParent { get; set; }

        public IEnumerable<AlertLogEntryModel> LogEntries
        {
            get
            {
                // A new array and a new timestamp are built on every read, so two reads never
                // return the same instances.
                return new AlertLogEntryModel[1]
                {
                    new AlertLogEntryModel(new AlertLogEntry()
                    {
                            ActionDesc = @"Log a web request",
                            ConditionState = ConditionTriggeredState.FailChanged,
                            Timestamp = DateTime.UtcNow.AddDays(-1),
                            AlertActionType = @"My Webhook",
                    }, @"sample.org - Default Session")
                };
            }
        }
    }
}
