using System;
using System.Collections.Generic;
using Torpeedo.Habbo_Hotel.Users;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    /// <summary>
    /// A user's unit in a room.
    /// </summary>
    public class RoomUser
    {
        public int RoomUserID;
        public User User;
        internal int connectionID;
        /// <summary>
        /// A room_rights row names this user and room.
        /// </summary>
        public bool HasRights;
        /// <summary>
        /// The user owns the room.
        /// </summary>
        public bool HasAdmin;
        /// <summary>
        /// Set when the unit's statuses changed; the room's cycle sends them and clears it.
        /// </summary>
        public bool MustUpdate;
        /// <summary>
        /// The unit's statuses by name, such as "flatctrl" or "mv".
        /// </summary>
        public Dictionary<string, RoomUserStatus> SpecialStates = new Dictionary<string, RoomUserStatus>();

        public int X;
        public int Y;
        public int Rotation;
        /// <summary>
        /// Where the unit walks to, -1 when it stands; and the tile of the step it is taking.
        /// </summary>
        internal int GoalX = -1;
        internal int GoalY;
        internal int NextX;
        internal int NextY;

        public class RoomUserStatus
        {
            public string Name;
            public bool Persistent;
            public string Data;
            public int Lifetime;

            public RoomUserStatus(string Name, bool Persistent, string Data, int Lifetime)
            {
                this.Name = Name;
                this.Persistent = Persistent;
                this.Data = Data;
                this.Lifetime = Lifetime;
            }
        }
    }
}
