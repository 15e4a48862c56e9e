/*
 * Reads room categories and room rows from the database and keeps one loaded RoomInstance per room
 * id in a static dictionary that every RoomManager object shares, with each access to it made
 * under a lock on that dictionary. Room rows come through readRooms, which joins each room with
 * its model's heightmap and door tile and orders them by id. getOwnRooms fills a list held by this
 * object, so getRooms returns the result of the last getOwnRooms call on this object, and an empty
 * list before any call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    /// <summary>
    /// Reads rooms for the navigator and hands out the loaded room instances. Each connection has
    /// its own manager; the instances are shared by all of them.
    /// </summary>
    public class RoomManager
    {
        /// <summary>
        /// Static, so every manager sees the same instances; nothing in this class removes an
        /// entry, so a room stays loaded once read.
        /// </summary>
        private static Dictionary<int, RoomInstance> Instances = new Dictionary<int, RoomInstance>();
        /// <summary>
        /// Ends with a space so that a WHERE condition can follow directly; readRooms then adds the
        /// ORDER BY.
        /// </summary>
        private const string roomQuery = "SELECT rooms.*, room_models.heightmap, room_models.doorx, room_models.doory FROM rooms JOIN room_models ON room_models.name = rooms.model ";
        /// <summary>
        /// Replaced as a whole by each getOwnRooms call.
        /// </summary>
        private List<RoomInfo> Rooms = new List<RoomInfo>();

        public List<RoomCategory> getCategories()
        {
            List<RoomCategory> Categories = new List<RoomCategory>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                foreach (DataRow dRow in dbClient.ReadDataSet("SELECT * FROM room_categories ORDER BY id").Tables[0].Rows)
                {
                    RoomCategory Category = new RoomCategory();
                    Category.ID = Convert.ToInt32(dRow["id"]);
                    Category.Name = dRow["name"].ToString();
                    Categories.Add(Category);
                }
            }
            return Categories;
        }

        /// <summary>
        /// Loads the rooms that the user owns; getRooms() returns them.
        /// </summary>
        public void getOwnRooms(User User)
        {
            // Rooms are matched by the owner's username, not by the user id.
            Rooms = readRooms("WHERE rooms.owner = @value", User.Username);
        }

        public List<RoomInfo> getRooms()
        {
            return Rooms;
        }

        public List<RoomInfo> getPublicRooms()
        {
            // The 0 is bound to @value, but this condition does not use it.
            return readRooms("WHERE rooms.public = 1", 0);
        }

        /// <summary>
        /// The users now in the room, 0 when it is not loaded.
        /// </summary>
        public int getCurrentUsers(int roomID)
        {
            lock (Instances)
            {
                // A room that is not loaded reports zero without reading the database.
                return Instances.ContainsKey(roomID) ? Instances[roomID].countUsers() : 0;
            }
        }

        public RoomInfo getGuestRoom(int roomID)
        {
            // Goes through getRoomInstance, so looking a room up this way also loads it into
            // Instances.
            return getRoomInstance(roomID).RoomInfo;
        }

        /// <summary>
        /// The room's one instance, loaded on first use; null when there is no such room.
        /// </summary>
        public RoomInstance getRoomInstance(int roomID)
        {
            // The check and the add happen under one lock, so two callers asking for the same id
            // get one shared instance; the database read happens inside the lock too.
            lock (Instances)
            {
                if (!Instances.ContainsKey(roomID))
                {
                    List<RoomInfo> Room = readRooms("WHERE rooms.id = @value", roomID);
                    // A missing room is not cached, so the next call for that id reads the
                    // database again.
                    if (Room.Count == 0)
                        return null;
                    Instances.Add(roomID, new RoomInstance(Room[0]));
                }
                return Instances[roomID];
            }
        }

        public void UpdateRoom(RoomInfo Room)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roomid", Room.RoomID);
                dbClient.AddParamWithValue("@name", Room.RoomName);
                dbClient.AddParamWithValue("@description", Room.RoomDescription);
                dbClient.AddParamWithValue("@status", Room.RoomStatus);
                dbClient.AddParamWithValue("@maxusers", Room.MaxUsers);
                dbClient.AddParamWithValue("@category", Room.RoomCategory);
                // Tags are stored as one comma-joined text, e.g. ["a", "b"] becomes "a,b".
                dbClient.AddParamWithValue("@tags", string.Join(",", Room.Tags));
                // The two flags are stored as 1 or 0.
                dbClient.AddParamWithValue("@enablepets", Room.EnablePets ? 1 : 0);
                dbClient.AddParamWithValue("@otherpetseatfood", Room.OtherPetsEatFood ? 1 : 0);
                dbClient.ExecuteQuery("UPDATE rooms SET name = @name, description = @description, status = @status, maxusers = @maxusers, category = @category, tags = @tags, enablepets = @enablepets, otherpetseatfood = @otherpetseatfood WHERE id = @roomid");
            }
        }

        private List<RoomInfo> readRooms(string Condition, object Value)
        {
            List<RoomInfo> Rooms = new List<RoomInfo>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                // Every condition passed in uses @value as its only parameter.
                dbClient.AddParamWithValue("@value", Value);
                foreach (DataRow dRow in dbClient.ReadDataSet(roomQuery + Condition + " ORDER BY rooms.id").Tables[0].Rows)
                    Rooms.Add(RoomInfo.Parse(dRow));
            }
            return Rooms;
        }
    }
}
