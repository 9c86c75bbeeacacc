/*
 * Playback and tracking states, with Stopped as the zero default value.
 */
using System.Windows;
namespace Calmeno.Editor.ViewModel
{
  public enum VideoState
  {
    Stopped,
    Playing,
    Paused,
    ManualTracking,
    AutoTracking
  }
}
