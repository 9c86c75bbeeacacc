/*
 * Names five object kinds used by statistics: link, popup, sidebar, video and href.
 */
using Calmeno.Editor.ViewModel;

namespace Calmeno.Player.Statistics
{
    public enum StatisticsObjectType
    {
        Link,
        Popup,
        Sidebar,
        Video,
        Href
    }
}
