/*
 * Abstracts a video playback backend: a seekable position, the video's on-screen area, play, stop
 * and pause, and loading a video by URI.
 */
using System;
using System.Windows;

namespace Calmeno.Player
{
    public interface IPlayerAdapter
    {
        TimeSpan Position { get; set; }

        Rect VideoArea { get; }

        void Play();

        void Stop();

        void Pause();

        void SetVideo(Uri uri);
    }
}
