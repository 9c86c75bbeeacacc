/*
 * Three-way choice of content, link or service, numbered 0 to 2.
 */
using System.Windows;


namespace Calmeno.Editor.ViewModel
{
  public enum ContentLinkType
  {
    Content,
    Link,
    Service
  }
}
