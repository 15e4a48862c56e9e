/*
 * Turns one row of the rooms table into a room's settings. Parse reads each column by name, so a
 * missing column throws, and flags stored as integers become true only when they are exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    /// <summary>
    /// A room's data from the rooms table, with its model's heightmap and door.
    /// </summary>
    public class RoomInfo
    {
        public int RoomID;
        public string RoomName;
        /// <summary>
        /// The owner's username.
        /// </summary>
        public string RoomOwner;
        public string RoomDescription;
        public int RoomStatus;
        public int MaxUsers;
        public int RoomCategory;
        public List<string> Tags = new List<string>();
        public bool EnablePets;
        public bool OtherPetsEatFood;
        public int voteAmount;
        public string RoomModel;
        /// <summary>
        /// The model's heightmap, rows separated by char 13.
        /// </summary>
        public string DefaultHeightmap;
        public int DoorX;
        public int DoorY;
        public int Style;
        public int Invisible;
        public string SWFs;

        public static RoomInfo Parse(DataRow dRow)
        {
            RoomInfo Room = new RoomInfo();
            Room.RoomID = Convert.ToInt32(dRow["id"]);
            Room.RoomName = dRow["name"].ToString();
            Room.RoomOwner = dRow["owner"].ToString();
            Room.RoomDescription = dRow["description"].ToString();
            Room.RoomStatus = Convert.ToInt32(dRow["status"]);
            Room.MaxUsers = Convert.ToInt32(dRow["maxusers"]);
            // Only the category's id is kept here, not a RoomCategory object.
            Room.RoomCategory = Convert.ToInt32(dRow["category"]);
            // Tags are stored comma-separated and empty entries are dropped, so "a,,b" gives two
            // tags and an empty column gives none. Entries are not trimmed, so "a, b" keeps the
            // space before "b".
            Room.Tags.AddRange(dRow["tags"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries));
            // Any other value, such as 2, reads as false.
            Room.EnablePets = Convert.ToInt32(dRow["enablepets"]) == 1;
            Room.OtherPetsEatFood = Convert.ToInt32(dRow["otherpetseatfood"]) == 1;
            Room.voteAmount = Convert.ToInt32(dRow["votes"]);
            Room.RoomModel = dRow["model"].ToString();
            // Copied as stored; its char 13 row breaks are not split here.
            Room.DefaultHeightmap = dRow["heightmap"].ToString();
            Room.DoorX = Convert.ToInt32(dRow["doorx"]);
            Room.DoorY = Convert.ToInt32(dRow["doory"]);
            Room.Style = Convert.ToInt32(dRow["style"]);
            // Invisible stays an integer rather than becoming a flag like EnablePets.
            Room.Invisible = Convert.ToInt32(dRow["invisible"]);
            Room.SWFs = dRow["swfs"].ToString();
            return Room;
        }
    }
}
