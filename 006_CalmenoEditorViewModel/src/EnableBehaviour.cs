/*
 * Four enable modes; None is zero, so an unset field reads None.
 */
using System.Windows;


namespace Calmeno.Editor.ViewModel
{
  public enum EnableBehaviour
  {
    None,
    OnClick,
    OnHover,
    Static 
  }
}
