/*
 * Two-valued access flag; Allowed is zero, so an unassigned field reads Allowed.
 */
using System.Windows;
using System.ServiceModel;
using System.Collections.Concurrent;

namespace Calmeno.Editor.ViewModel.Service
{
  public enum AccessTypes
  {
    Allowed,
    Forbidden
  }


}
