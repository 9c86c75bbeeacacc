/*
 * Byte-backed choice between pixel and percent sizing; Pixel is the zero default.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Resources;

namespace Calmeno.Editor.ViewModel
{
  public enum VisualObjectSizeType : byte
  {
    Pixel, 
    Percent
  }
}
