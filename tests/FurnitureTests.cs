/*
 * Tests moving furniture between a member's hand and a room: listing the hand, placing, moving,
 * picking up and working a room dimmer. Each step is checked in the replies a second client in the
 * room receives and in the furniture or room_dimmers tables. The helpers Enter, NewRoom, Count and
 * Told are internal so PetTests can use them as well.
 */
using Xunit;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class FurnitureTests
    {
        /// <summary>
        /// Puts Client in the room as Owner and Other as a newly made member, so Other is present
        /// but holds no room rights.
        /// </summary>
        internal static void Enter(Client Client, Client Other, string Owner, int Room)
        {
            Client.Enter(Owner, Room);
            TestServer.Member(out string Name);
            Other.Enter(Name, Room);
        }

        /// <summary>
        /// Creates a member and a room owned by that member. It returns the room id and hands back
        /// the owner's id and name.
        /// </summary>
        internal static int NewRoom(out int OwnerID, out string Owner)
        {
            OwnerID = TestServer.Member(out Owner);
            return TestServer.Room(Owner, out _);
        }

        internal static int Count(string Query, params object[] Values)
        {
            return TestServer.Value("SELECT COUNT(*) FROM " + Query, Values);
        }

        /// <summary>
        /// First reads and takes To's pending messages and takes From's, so a reply from an earlier
        /// step is not matched. Then From sends ID with Content and To waits for Header. It returns
        /// the body of the first Header message To holds, or null if none came.
        /// </summary>
        internal static string Told(Client To, Client From, string ID, string Content, string Header)
        {
            To.Read();
            To.Messages();
            From.Messages();
            From.Send(ID, Content);
            To.Read(Header);
            return To.Messages().Find(M => M.StartsWith(Header))?.Substring(Header.Length);
        }

        /// <summary>
        /// Each call makes its own catalogue item of the given type with sprite 7 on page 1. It
        /// then makes a furniture row of that template owned by OwnerID in Room, where 0 is the
        /// hand, and returns the furniture id.
        /// </summary>
        private static int Item(int OwnerID, string Type, int Room = 0)
        {
            return TestServer.Sql("INSERT INTO furniture (templateid, ownerid, roomid) VALUES (@p0, @p1, @p2)",
                TestServer.Sql("INSERT INTO catalogue_items (pageid, name, type, spriteid) VALUES (1, 'a', @p0, 7)", Type), OwnerID, Room);
        }

        [Fact]
        public void Ft_SendsTheHand()
        {
            int ID = TestServer.Member(out string Name);
            int Floor = Item(ID, "s"), Wall = Item(ID, "i");
            // This third item is already in a room, so the hand count must be 2.
            Item(ID, "s", TestServer.Room(Name, out _));
            using (Client Client = new Client())
            {
                Client.Enter(Name, TestServer.Room(Name, out _));
                string Hand = Client.Ask("FT", "", "BL");
                // Hand entries carry the negated furniture id; the type s item is marked S and the
                // type i item is marked I.
                Assert.StartsWith(V(2) + V(-Floor) + V(0) + "S", Hand);
                Assert.Contains(V(-Wall) + V(0) + "I", Hand);
            }
        }

        [Fact]
        public void Az_PlacesWithRights_ElseNothing()
        {
            int Room = NewRoom(out _, out string Owner);
            int Placer = TestServer.Member(out string Name), Own = Item(TestServer.Member(out string Name2), "s");
            // Placer holds rights in the room, while Own belongs to the second member, who has
            // none.
            TestServer.Sql("INSERT INTO room_rights (userid, roomid) VALUES (@p0, @p1)", Placer, Room);
            int Floor = Item(Placer, "s"), Wall = Item(Placer, "i");
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Client.Enter(Name, Room);
                Other.Enter(Name2, Room);
                // The floor item is placed at 6,7 with rotation 2, and the other client sees it
                // with sprite 7 before that position.
                Assert.StartsWith(V(Floor) + V(7) + V(6) + V(7) + V(2), Told(Other, Client, "AZ", Client.B64String("-" + Floor + " 6 7 2"), "A]"));
                Assert.Equal(1, Count("furniture WHERE id = @p0 AND roomid = @p1 AND x = 6 AND y = 7 AND rotation = 2", Floor, Room));
                Client.Read("BL");
                // After placing, the hand is sent again holding only the wall item, with count 1.
                Assert.Contains(Client.Messages(), M => M.StartsWith("BL" + V(1) + V(-Wall)));
                // A wall item takes a wall position string instead of coordinates and is announced
                // with AS instead of A].
                Assert.Equal(Wall + "\x02" + "7\x02:w\x02\x02", Told(Other, Client, "AZ", Client.B64String("-" + Wall + " :w"), "AS"));
                Assert.Equal(1, Count("furniture WHERE id = @p0 AND roomid = @p1 AND wallpos = ':w'", Wall, Room));
                // Without rights the placement is ignored: no A] reaches the room and the item
                // stays out of every room.
                Assert.Null(Told(Client, Other, "AZ", Client.B64String("-" + Own + " 8 8 0"), "A]"));
                Assert.Equal(0, Count("furniture WHERE id = @p0 AND roomid > 0", Own));
            }
        }

        [Fact]
        public void Ai_MovesWithRights_ElseSendsItBack()
        {
            int Room = NewRoom(out _, out string Owner);
            // The item is made with owner 0 and already stands in the room.
            int Floor = Item(0, "s", Room);
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Enter(Client, Other, Owner, Room);
                Assert.StartsWith(V(Floor) + V(7) + V(6) + V(7) + V(2), Told(Other, Client, "AI", V(Floor) + V(6) + V(7) + V(2), "A_"));
                Assert.Equal(1, Count("furniture WHERE id = @p0 AND x = 6 AND y = 7 AND rotation = 2", Floor));
                // The visitor has no rights, so the room gets no move. Instead the visitor is sent
                // A_ with the item back at its stored 6,7 and rotation 2.
                Assert.Null(Told(Client, Other, "AI", V(Floor) + V(9) + V(9) + V(0), "A_"));
                Other.Read("A_");
                Assert.Contains(Other.Messages(), M => M.StartsWith("A_" + V(Floor) + V(7) + V(6) + V(7) + V(2)));
            }
        }

        [Fact]
        public void Ac_OwnerPicksUpIntoTheHand()
        {
            int Room = NewRoom(out int OwnerID, out string Owner);
            int Floor = Item(0, "s", Room), Wall = Item(0, "i", Room);
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Enter(Client, Other, Owner, Room);
                // AC takes 0 and the id for a floor item, or 1 and the id for a wall item. The
                // owner's pickup moves both items into the owner's hand, with roomid 0 and the
                // owner's id.
                Assert.StartsWith(V(Floor) + V(7) + V(0) + V(0), Told(Other, Client, "AC", V(0) + V(Floor), "A^"));
                Client.Read("BL");
                Assert.Contains(Client.Messages(), M => M.StartsWith("BL" + V(1) + V(-Floor)));
                Assert.StartsWith(Wall + "\x02", Told(Other, Client, "AC", V(1) + V(Wall), "AT"));
                Assert.Equal(2, Count("furniture WHERE id IN (@p0, @p1) AND roomid = 0 AND ownerid = @p2", Floor, Wall, OwnerID));
            }
        }

        [Fact]
        public void Eu_Ev_Ew_Dimmer()
        {
            int Room = NewRoom(out _, out string Owner);
            // The dimmer row starts with only preset2 set; the later count shows it disabled on
            // preset 1.
            TestServer.Sql("INSERT INTO room_dimmers (roomid, itemid, preset2) VALUES (@p0, @p1, '2,#00FF00,9')", Room, Item(0, "i", Room));
            string Query = "room_dimmers WHERE roomid = @p0 AND enabled = @p1 AND preset_cur = @p2 AND preset2 = @p3";
            // Apply picks preset 2 and carries colour #FF0000 with value 3.
            string Apply = V(2) + V(1) + Client.B64String("#FF0000") + V(3);
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Enter(Client, Other, Owner, Room);
                // The visitor's EV and EW change nothing, as the count that follows shows.
                Assert.Null(Told(Client, Other, "EV", Apply, "AU"));
                Assert.Null(Told(Client, Other, "EW", "", "AU"));
                Assert.Equal(1, Count(Query, Room, 0, 1, "2,#00FF00,9"));
                string Preset = V(1) + "#000000\x02" + V(255);
                // EU lists three presets; the two unset ones default to #000000 with 255.
                Assert.Equal(V(3) + V(1) + V(1) + Preset + V(2) + V(2) + "#00FF00\x02" + V(9) + V(3) + Preset, Client.Ask("EU", "", "Em"));
                Assert.EndsWith("2,2,1,#FF0000,3\x02", Told(Other, Client, "EV", Apply, "AU"));
                // Applying preset 2 enables the dimmer, makes it current and stores 1,#FF0000,3 in
                // preset2.
                Assert.Equal(1, Count(Query, Room, 1, 2, "1,#FF0000,3"));
                // Apply.Substring(1) drops the leading preset number, and putting 0 in its place
                // gets no AU.
                Assert.Null(Told(Other, Client, "EV", V(0) + Apply.Substring(1), "AU"));
                // EW switches the dimmer off: the message now starts with 1 instead of 2 and
                // enabled is back to 0.
                Assert.EndsWith("1,2,1,#FF0000,3\x02", Told(Other, Client, "EW", "", "AU"));
                Assert.Equal(1, Count(Query, Room, 0, 2, "1,#FF0000,3"));
            }
        }
    }
}
