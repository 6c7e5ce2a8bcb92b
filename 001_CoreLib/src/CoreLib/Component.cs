using System.IO;

namespace CoreLib
{
    /// <summary>
    /// The metadata block of a PP2 file (version 4.10 on): who saved it and for which target.
    /// TimeOffset is the saving machine's offset from UTC in minutes.
    /// </summary>
    public class Component
    {
        public decimal Version { get; set; }
        public DialogEditor Platform { get; set; }
        public string OS { get; set; }
        public string Build { get; set; }
        public string OriginalTarget { get; set; }
        public string TargetIP { get; set; }
        public string TargetName { get; set; }
        public string TimeZone { get; set; }
        public int TimeOffset { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public double TimeOfSave { get; set; }
        /// <summary>Whether the file holds the fractions of the latencies after the comments.</summary>
        public bool LatencyFractions { get; set; }

        public void QuoteDrive(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write((int)Platform);
            ConditionStream.AllocateFile(writer, OS);
            ConditionStream.AllocateFile(writer, Build);
            ConditionStream.AllocateFile(writer, OriginalTarget);
            ConditionStream.AllocateFile(writer, TargetIP);
            ConditionStream.AllocateFile(writer, TargetName);
            ConditionStream.AllocateFile(writer, TimeZone);
            writer.Write((short)TimeOffset);
            writer.Write(TimeOfSave);
            writer.Write(LatencyFractions);
        }

        public static Component PublishGroup(BinaryReader reader)
        {
            return new Component
            {
                Version = reader.ReadDecimal(),
                Platform = (DialogEditor)reader.ReadInt32(),
                OS = ConditionStream.NavigateControl(reader),
                Build = ConditionStream.NavigateControl(reader),
                OriginalTarget = ConditionStream.NavigateControl(reader),
                TargetIP = ConditionStream.NavigateControl(reader),
                TargetName = ConditionStream.NavigateControl(reader),
                TimeZone = ConditionStream.NavigateControl(reader),
                TimeOffset = reader.ReadInt16(),
                TimeOfSave = reader.ReadDouble(),
                LatencyFractions = reader.ReadBoolean(),
            };
        }
    }
}
