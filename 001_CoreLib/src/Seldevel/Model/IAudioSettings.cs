/*
 * Holds audio alert settings: an on/off switch, a volume and sound file for good, warning and
 * critical latency and for lost packets, a stream URL, pitch sensitivity, expected latency and
 * vibration.
 */
using System;

namespace Seldevel.Model
{
	public interface IAudioSettings
	{
		Boolean PlayAudioAlerts { get; set; }
		float VolumeLostPacket { get; set; }
		float VolumeGoodLatency { get; set; }
		float VolumeWarningLatency { get; set; }
		float VolumeCriticalLatency { get; set; }
		string AudioFileGood { get; set; }
		string AudioFileWarning { get; set; }
		string AudioFileCritical { get; set; }
		string AudioFileLostPacket { get; set; }
		string AudioStreamUrl { get; set; }
		float PitchShiftSensitivity { get; set; }
		int ExpectedLatency { get; set; }
		Boolean VibrateLostPacket { get; set; }
	}
}
