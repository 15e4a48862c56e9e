/*
 * Pairs a room category's id with its name.
 */
using System;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    public class RoomCategory
    {
        public int ID;
        public string Name;
    }
}
