using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Encoding = Torpeedo.Net.Encoding;
using Torpeedo.Habbo_Hotel.Catalogue;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Net;
using Torpeedo.Net.Messages;
using Torpeedo.Storage;

namespace Torpeedo.Habbo_Hotel.Rooms
{
    /// <summary>
    /// A room's floor and furniture: the model's tiles, walking, and placing, moving and picking up
    /// items, each saved and told to the room.
    /// </summary>
    public class RoomInteractor
    {
        private const string itemQuery = "SELECT furniture.*, catalogue_items.* FROM furniture JOIN catalogue_items ON catalogue_items.templateid = furniture.templateid WHERE ";
        private RoomInstance Room;
        private string[] Heightmap;

        public RoomInteractor(RoomInstance Room)
        {
            this.Room = Room;
            this.Heightmap = Room.RoomInfo.DefaultHeightmap.Split(Convert.ToChar(13));
        }

        /// <summary>
        /// The model's heightmap as the client draws it: each row followed by char 13.
        /// </summary>
        public string ClientMap
        {
            get
            {
                return string.Join(Convert.ToChar(13), Heightmap) + Convert.ToChar(13);
            }
        }

        /// <summary>
        /// Whether the tile is on the model and open ('x' is closed).
        /// </summary>
        internal bool isOpen(int X, int Y)
        {
            return Y >= 0 && Y < Heightmap.Length && X >= 0 && X < Heightmap[Y].Length && Heightmap[Y][X] != 'x';
        }

        internal int heightAt(int X, int Y)
        {
            return isOpen(X, Y) && char.IsDigit(Heightmap[Y][X]) ? Heightmap[Y][X] - '0' : 0;
        }

        /// <summary>
        /// Lets the user's unit (or the unit given) walk to the tile, when that tile is open or
        /// Override is set.
        /// </summary>
        public void RequestMovePlayer(User User, int X, int Y, RoomUser Unit, bool Override)
        {
            if (Unit == null)
                Unit = Room.GetUser(User);
            if (Unit == null || (!Override && !isOpen(X, Y)))
                return;
            Unit.GoalY = Y;
            Unit.GoalX = X;
        }

        /// <summary>
        /// The unit's next tile towards its goal: diagonally where that tile is open, else along
        /// one axis. Sets NextX, NextY and the unit's turn; false when no step is open.
        /// </summary>
        internal bool nextStep(RoomUser Unit)
        {
            int dX = Math.Sign(Unit.GoalX - Unit.X);
            int dY = Math.Sign(Unit.GoalY - Unit.Y);
            int[][] Steps = { new int[] { dX, dY }, new int[] { dX, 0 }, new int[] { 0, dY } };
            foreach (int[] Step in Steps)
            {
                if ((Step[0] != 0 || Step[1] != 0) && isOpen(Unit.X + Step[0], Unit.Y + Step[1]))
                {
                    Unit.NextX = Unit.X + Step[0];
                    Unit.NextY = Unit.Y + Step[1];
                    // Turns 0 to 7 clockwise from north (y falling).
                    Unit.Rotation = new int[,] { { 7, 6, 5 }, { 0, 0, 4 }, { 1, 2, 3 } }[Step[0] + 1, Step[1] + 1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Items that meet the condition; @roomid is this room and @value the value given.
        /// </summary>
        private List<CatalogueItem> readItems(string Condition, object Value)
        {
            List<CatalogueItem> Items = new List<CatalogueItem>();
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roomid", Room.RoomInfo.RoomID);
                dbClient.AddParamWithValue("@value", Value);
                foreach (DataRow dRow in dbClient.ReadDataSet(itemQuery + Condition + " ORDER BY furniture.id").Tables[0].Rows)
                    Items.Add(CatalogueItem.Parse(dRow));
            }
            return Items;
        }

        private CatalogueItem readRoomItem(int itemID)
        {
            List<CatalogueItem> Items = readItems("furniture.roomid = @roomid AND furniture.id = @value", itemID);
            return Items.Count > 0 ? Items[0] : null;
        }

        /// <summary>
        /// A floor item: id, sprite, x, y, turn, height, then its data.
        /// </summary>
        private string floorEntry(CatalogueItem Item)
        {
            return Encoding.encodeVL64(Item.ID) + Encoding.encodeVL64(Item.SpriteID) + Encoding.encodeVL64(Item.X) +
                Encoding.encodeVL64(Item.Y) + Encoding.encodeVL64(Item.Rotation) + heightAt(Item.X, Item.Y) + Convert.ToChar(2) +
                Item.ExtraData + Convert.ToChar(2);
        }

        /// <summary>
        /// A wall item: id, sprite, wall position and data, each followed by char 2.
        /// </summary>
        private string wallEntry(CatalogueItem Item)
        {
            return Item.ID.ToString() + Convert.ToChar(2) + Item.SpriteID + Convert.ToChar(2) + Item.WallPosition +
                Convert.ToChar(2) + Item.ExtraData + Convert.ToChar(2);
        }

        private string buildList(string Type, bool Floor)
        {
            List<CatalogueItem> Items = readItems("furniture.roomid = @roomid AND catalogue_items.type = @value", Type);
            StringBuilder List = new StringBuilder(Encoding.encodeVL64(Items.Count));
            foreach (CatalogueItem Item in Items)
                List.Append(Floor ? floorEntry(Item) : wallEntry(Item));
            return List.ToString();
        }

        public string BuildFloorFurniList()
        {
            return buildList("s", true);
        }

        public string BuildWallFurniList()
        {
            return buildList("i", false);
        }

        /// <summary>
        /// The user's items that are not in a room.
        /// </summary>
        public List<CatalogueItem> GetHandFurniList(int userID)
        {
            return readItems("furniture.ownerid = @value AND furniture.roomid = 0", userID);
        }

        private void broadcastItem(string Header, string Entry)
        {
            serverMessage Message = new serverMessage(Header);
            Message.Append(Entry);
            Room.RoomBroadcast(Message);
        }

        /// <summary>
        /// Places an item from the user's hand, or moves one in the room; saves it and tells the room.
        /// </summary>
        public void RequestMoveFloorItem(User User, int itemID, int X, int Y, int Rotation, bool fromHand, int connectionID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@id", itemID);
                dbClient.AddParamWithValue("@roomid", Room.RoomInfo.RoomID);
                dbClient.AddParamWithValue("@userid", User.userID);
                dbClient.AddParamWithValue("@x", X);
                dbClient.AddParamWithValue("@y", Y);
                dbClient.AddParamWithValue("@rotation", Rotation);
                dbClient.ExecuteQuery("UPDATE furniture SET roomid = @roomid, x = @x, y = @y, rotation = @rotation WHERE id = @id AND " +
                    (fromHand ? "ownerid = @userid AND roomid = 0" : "roomid = @roomid"));
            }
            SendFurniMovement(true, fromHand, itemID, connectionID);
        }

        /// <summary>
        /// Sends the floor item as it stands, as added (A]) or changed (A_), to the room or to that
        /// connection alone.
        /// </summary>
        public void SendFurniMovement(bool toRoom, bool Added, int itemID, int connectionID)
        {
            CatalogueItem Item = readRoomItem(itemID);
            if (Item == null)
                return;
            serverMessage Message = new serverMessage(Added ? "A]" : "A_");
            Message.Append(floorEntry(Item));
            gameConnection Connection = gameConnectionManager.getConnection(connectionID);
            if (toRoom)
                Room.RoomBroadcast(Message);
            else if (Connection != null)
                Connection.sendMessage(Message);
        }

        /// <summary>
        /// Places a wall item from the user's hand, or moves one on the room's walls; saves it and
        /// tells the room.
        /// </summary>
        public void RequestMoveWallItem(int itemID, string wallPosition, User User, bool fromHand, int connectionID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@id", itemID);
                dbClient.AddParamWithValue("@roomid", Room.RoomInfo.RoomID);
                dbClient.AddParamWithValue("@userid", User.userID);
                dbClient.AddParamWithValue("@wallpos", wallPosition);
                dbClient.ExecuteQuery("UPDATE furniture SET roomid = @roomid, wallpos = @wallpos WHERE id = @id AND " +
                    (fromHand ? "ownerid = @userid AND roomid = 0" : "roomid = @roomid"));
            }
            CatalogueItem Item = readRoomItem(itemID);
            if (Item != null)
                broadcastItem(fromHand ? "AS" : "AU", wallEntry(Item));
        }

        public void RequestPickupFloorItem(int itemID, int userID)
        {
            pickupItem(itemID, userID, "A^", true);
        }

        public void RequestPickupWallItem(int itemID, int userID)
        {
            pickupItem(itemID, userID, "AT", false);
        }

        /// <summary>
        /// Takes the item out of the room into the user's hand and tells the room.
        /// </summary>
        private void pickupItem(int itemID, int userID, string Header, bool Floor)
        {
            CatalogueItem Item = readRoomItem(itemID);
            if (Item == null)
                return;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@id", itemID);
                dbClient.AddParamWithValue("@userid", userID);
                dbClient.ExecuteQuery("UPDATE furniture SET roomid = 0, ownerid = @userid WHERE id = @id");
            }
            broadcastItem(Header, Floor ? floorEntry(Item) : wallEntry(Item));
        }

        /// <summary>
        /// The room's dimmer with its current preset and presets, null when the room has none.
        /// </summary>
        public CatalogueItem GetRoomDimmer(int roomID)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roomid", roomID);
                DataTable dTable = dbClient.ReadDataSet("SELECT * FROM room_dimmers WHERE roomid = @roomid").Tables[0];
                if (dTable.Rows.Count == 0)
                    return null;

                CatalogueItem Dimmer = new CatalogueItem();
                Dimmer.ID = Convert.ToInt32(dTable.Rows[0]["itemid"]);
                Dimmer.PresetCur = Convert.ToInt32(dTable.Rows[0]["preset_cur"]);
                for (int Index = 1; Index <= 3; Index++)
                    Dimmer.Presets[Index] = dTable.Rows[0]["preset" + Index].ToString();
                Dimmer.ExtraData = (Convert.ToInt32(dTable.Rows[0]["enabled"]) + 1) + "," + Dimmer.PresetCur + "," + Dimmer.Presets[Dimmer.PresetCur];
                return Dimmer;
            }
        }

        /// <summary>
        /// With Apply, saves the preset, makes it current and switches the dimmer on; without,
        /// switches the dimmer on or off. The dimmer item's data follows and the room is told (AU).
        /// </summary>
        public void UpdateRoomDimmer(int roomID, int Preset, int State, string Colour, int Intensity, bool Apply)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@roomid", roomID);
                dbClient.AddParamWithValue("@preset", Preset);
                dbClient.AddParamWithValue("@data", State + "," + Colour + "," + Intensity);
                if (Apply)
                    dbClient.ExecuteQuery("UPDATE room_dimmers SET preset1 = IF(@preset = 1, @data, preset1), preset2 = IF(@preset = 2, @data, preset2), preset3 = IF(@preset = 3, @data, preset3), preset_cur = @preset, enabled = 1 WHERE roomid = @roomid");
                else
                    dbClient.ExecuteQuery("UPDATE room_dimmers SET enabled = 1 - enabled WHERE roomid = @roomid");
            }

            CatalogueItem Dimmer = GetRoomDimmer(roomID);
            if (Dimmer == null)
                return;
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                dbClient.AddParamWithValue("@id", Dimmer.ID);
                dbClient.AddParamWithValue("@extradata", Dimmer.ExtraData);
                dbClient.ExecuteQuery("UPDATE furniture SET extradata = @extradata WHERE id = @id");
            }
            CatalogueItem Item = readRoomItem(Dimmer.ID);
            if (Item != null)
                broadcastItem("AU", wallEntry(Item));
        }
    }
}
