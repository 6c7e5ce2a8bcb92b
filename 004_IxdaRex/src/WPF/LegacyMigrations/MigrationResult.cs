using System;
using System.Collections.Generic;

namespace IxdaRex.WPF.LegacyMigrations
{
    /// <summary>
    /// What a legacy-settings migration did: the options it carried out, and the notes and errors
    /// of each option.
    /// </summary>
    public class MigrationResult
    {
        public List<MigrationOption> MigrationOptionsPerformed { get; set; } = new List<MigrationOption>();

        public Dictionary<MigrationOption, List<MigrationNote>> MigrationNotes { get; set; } = new Dictionary<MigrationOption, List<MigrationNote>>();

        public Dictionary<MigrationOption, List<Exception>> MigrationExceptions { get; set; } = new Dictionary<MigrationOption, List<Exception>>();

        public void AddMigrationNote(MigrationOption option, MigrationNoteType noteType, string message)
        {
            if (!MigrationNotes.TryGetValue(option, out var notes))
                MigrationNotes[option] = notes = new List<MigrationNote>();
            notes.Add(new MigrationNote { NoteType = noteType, Message = message });
        }

        public void AddMigrationException(MigrationOption option, Exception exception)
        {
            if (!MigrationExceptions.TryGetValue(option, out var exceptions))
                MigrationExceptions[option] = exceptions = new List<Exception>();
            exceptions.Add(exception);
        }
    }

    /// <summary>
    /// One note of a migration option.
    /// </summary>
    public class MigrationNote
    {
        public MigrationNoteType NoteType { get; set; }

        public string Message { get; set; }
    }
}
