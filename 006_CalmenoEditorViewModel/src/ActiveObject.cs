/*
 * Four enumerations for popup style, link target, sidebar placement and single or composite kind,
 * each numbered from zero.
 */
using System;
using System.Windows;
using System.Windows.Resources;



namespace Calmeno.Editor.ViewModel
{
  public enum ActiveObjectPopupType : byte
  {
	  Default,
	  Dialog,
	  Think,
	  Transparent      
  }

  /// <summary>
  /// Backed by short rather than byte; Empty is 0 and each later member counts up by one.
  /// </summary>
  public enum ActiveObjectLinkType : short
  {
      Empty,
      Avs,
      Web,
      Scenario,
      Streaming,
      Frame
  }

  public enum ActiveObjectSidebarLocation : byte
  {
	  Right,
	  Left,
	  Top,
	  Bottom	  
  }

  public enum ActiveObjectKind
  {
    Single,
    Composite
  }
}
