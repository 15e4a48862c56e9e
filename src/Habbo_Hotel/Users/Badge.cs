using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Users
{
    public class Badge
    {
        public string BadgeName;
        public int BadgeSlot;

        /// <summary>
        /// A badge from a row of any of the three badge tables.
        /// </summary>
        public static Badge Parse(DataRow dRow)
        {
            Badge Badge = new Badge();
            Badge.BadgeName = dRow["badgeid"].ToString();
            return Badge;
        }
    }
}
