using System;

namespace Calmeno.Player.Statistics
{
    /// <summary>
    /// Builds one statistics record in the form the browser sends its own
    /// ("ObjectType=Href&amp;ObjectURL=..."): ObjectType=Popup&amp;ObjectName=...&amp;ObjectID=....
    /// </summary>
    public class StatisticsStringBuilder
    {
        public StatisticsObjectType ObjectType { get; set; }

        public string ObjectName { get; set; }

        public uint ObjectID { get; set; }

        public void Clear()
        {
            ObjectType = default(StatisticsObjectType);
            ObjectName = null;
            ObjectID = 0;
        }

        public override string ToString()
        {
            return "ObjectType=" + ObjectType
                + "&ObjectName=" + Uri.EscapeDataString(ObjectName ?? string.Empty)
                + "&ObjectID=" + ObjectID;
        }
    }
}
