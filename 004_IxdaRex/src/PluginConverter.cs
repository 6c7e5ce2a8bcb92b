/*
 * Plays an audio file without blocking. A path that does not exist as given is taken as relative
 * to the Alert Sounds folder beside the program, and the player and reader are disposed when
 * playback stops.
 */
using System;
using System.Windows;
using System.IO;
using NAudio.Wave;

namespace IxdaRex
{
    public static class PluginConverter
    {
        public static readonly string _basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Alert Sounds");

        public static void PublishGroup(string path)
        {
            if (!File.Exists(path))
            {
                path = Path.Combine(_basePath, path);
            }

            var waveStream = new AudioFileReader(path);

            var waveOut = new WaveOutEvent();
            waveOut.Init(waveStream);
            waveOut.Play();
            waveOut.PlaybackStopped += (sender, e) =>
            {
                waveOut.Dispose();
                waveStream.Dispose();
            };
        }
    }
}
