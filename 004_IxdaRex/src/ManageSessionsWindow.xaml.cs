using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Seldevel.Controller;
using Seldevel.Persistence;
using IxdaRex.WPF.SessionManagement;

namespace IxdaRex
{

    /// <summary>
    /// Design-time model with two fixed sample sessions. Most commands stay unset.
    /// </summary>
    public class DesignSessionManagementViewModel : ISessionManagementViewModel
    {
        private readonly IEnumerable<ISessionSnapshot> sessions;

        public DesignSessionManagementViewModel()
        {
            // The two samples cover both persistence modes, both DynamicDnsMode values and very
            // different sample counts (4000 and 19).
            sessions = new[]
            {
                new CoreLib.Assembly
                {
                    // Times are relative to UtcNow, so the sessions always look 5 and 10 days old.
                    PersistenceMode = SessionPersistenceMode.PersistLocally,
                    TargetDescription = "Him supposing resolution for far how she continuing and influence",
                    TargetIP = IPAddress.Parse("203.0.113.56"),
                    StartTime = DateTime.UtcNow.AddDays(-5),
                    EndTime = DateTime.UtcNow,
                    SampleCount = 4000,
                    DynamicDnsMode = DynamicDnsMode.Auto
                },
                new CoreLib.Assembly
                {
                    PersistenceMode = SessionPersistenceMode.AdHoc,
                    TargetDescription = "Near that we first walk up her so",
                    TargetIP = IPAddress.Parse("74.125.21.56"),
                    StartTime = DateTime.UtcNow.AddDays(-10),
                    EndTime = DateTime.UtcNow.AddHours(-1),
                    SampleCount = 19,
                    DynamicDnsMode = DynamicDnsMode.Off
                }
            };
        }

        public System.Windows.Input.ICommand CancelCommand { get; set; }

        public IClosable ClosableParent { get; set; }

        public System.Windows.Input.ICommand DeleteSessionsCommand { get; set; }

        public SessionPersistenceMode? ExpectedPersistenceModel { get; set; }

        public System.Windows.Input.ICommand ExportSessionsCommand { get; }

        public System.Windows.Input.ICommand OpenSessionsCommand { get; }

        public System.Windows.Input.ICommand EnableDynDnsCommand { get; }

        public System.Windows.Input.ICommand DisableDynDnsCommand { get; }

        public System.Collections.IList SelectedSessions { get; set; }

        public Visibility MagnetoVisibility { get; set; }
        
        public IEnumerable<ISessionSnapshot> Sessions => sessions;

        /// <summary>
        /// GetDefaultView returns the same view for the same collection, so sorting and filtering
        /// are shared across calls.
        /// </summary>
        public ICollectionView SessionsView => CollectionViewSource.GetDefaultView(Sessions);

        public Task Load()
        {
            // Sessions are built in the constructor, so there is nothing to load.
            return null;
        }

        /// <summary>
        /// There is nothing to release.
        /// </summary>
        public void Closing()
        {
        }
    }

}
