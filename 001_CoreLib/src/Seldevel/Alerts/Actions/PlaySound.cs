/*
 * Plays the configured sound file by passing its path to HandleSoundCallback, which the host
 * application must set. The callback is checked at start and again before each play, and a missing
 * callback throws an exception.
 */
using CoreLib;
using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class PlaySound : AlertAction
    {
        public PlaySound()
        {
        }

        public delegate void HandleSoundCallbackDelegate(string soundFilePath);

        public override string TypeID => RootContext.Lookup(96034);
        public override string TypeName => RootContext.Lookup(96053);

        [Setting("buzzer.mp3")]
        public string SoundFile { get; set; }

        /// <summary>
        /// Ignored as a setting; it must be assigned before PerformStart, PerformAction or a test
        /// alert runs.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public HandleSoundCallbackDelegate HandleSoundCallback { get; set; }

        private void CheckHandlerSet()
        {
            if (HandleSoundCallback == null)
                throw new Exception(RootContext.Lookup(96078));
        }

        protected override void PerformStart()
        {
            CheckHandlerSet();
        }

        public override void PerformAction(DatabaseTree state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            // The description is set before playing, so it stays in place even if the callback
            // throws.
            LastPerformResultDescription = RootContext.Lookup(96183) + SoundFile;
            DoPlay();
        }

        private void DoPlay()
        {
            CheckHandlerSet();
            HandleSoundCallback(SoundFile);
        }

        public override string PerformTestAlert()
        {
            DoPlay();
            return null;
        }

        protected override void PerformStop()
        {
        }
    }
}
