/*
 * Tests room messages over live clients: category and room lists, entering with rights by role,
 * loading a room's map and users, saving settings, walking, waving and wearing badges. Rooms come
 * from TestServer.Room with a member name as owner. Several tests use a second client to check
 * what the rest of the room is told. Tests that walk use fixed sleeps so the server's timed status
 * updates have gone out before the queues are read.
 */
using System.Collections.Generic;
using System.Threading;
using Torpeedo.Net;
using Xunit;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class RoomTests
    {
        [Fact]
        public void BW_ListsTheRoomCategories()
        {
            string Name = TestServer.Unique("cat");
            int ID = TestServer.Sql("INSERT INTO room_categories (name) VALUES (@p0)", Name);
            using (Client Client = new Client())
            {
                string Reply = Client.Ask("BW", "", "C]");
                // The reply opens with the number of categories, read back with decodeVL64 and
                // compared to the table's count.
                Assert.Equal(TestServer.Value("SELECT COUNT(*) FROM room_categories"), Encoding.decodeVL64(Reply));
                Assert.Contains(V(ID) + Name + "\x02", Reply);
            }
        }

        [Fact]
        public void Fr_ListsOwnRoomsWithUsersAndRisingSearchID()
        {
            TestServer.Member(out string Owner);
            TestServer.Member(out string Other);
            int First = Room(Owner, out string FirstName);
            int Second = Room(Owner, out string SecondName);
            Room(Other, out string OtherName);
            using (Client Client = new Client())
            {
                Client.Enter(Owner, First);
                string Reply = Client.Ask("Fr", "", "GC");
                // The reply opens with 1, 5 and the count 2, which covers Owner's two rooms. The
                // third room belongs to Other and must be absent.
                Assert.StartsWith(V(1) + V(5) + "\x02" + V(2), Reply);
                // First, where the owner stands, ends in HI, while the empty Second ends in HH.
                Assert.Contains(V(First) + "H" + FirstName + "\x02" + Owner + "\x02HI", Reply);
                Assert.Contains(V(Second) + "H" + SecondName + "\x02" + Owner + "\x02HH", Reply);
                Assert.DoesNotContain(OtherName, Reply);
                // Asking again raises the leading value from 1 to 2.
                Assert.StartsWith(V(2) + V(5), Client.Ask("Fr", "", "GC"));
            }
        }

        [Fact]
        public void E_ListsThePublicRooms()
        {
            // The room gets an empty owner name and is then made public, so the E| list counts it.
            int ID = Room("", out string Name);
            TestServer.Sql("UPDATE rooms SET public = 1 WHERE id = @p0", ID);
            using (Client Client = new Client())
            {
                string Reply = Client.Ask("E|", "", "GB");
                Assert.Equal(TestServer.Value("SELECT COUNT(*) FROM rooms WHERE public = 1"), Encoding.decodeVL64(Reply));
                Assert.Contains("I" + Name + "\u0002a room\x02", Reply);
            }
        }

        [Fact]
        public void FG_EntersWithRightsByRole()
        {
            TestServer.Member(out string Owner);
            int Holder = TestServer.Member(out string HolderName);
            TestServer.Member(out string Visitor);
            int ID = Room(Owner, out _);
            TestServer.Sql("UPDATE rooms SET votes = 7 WHERE id = @p0", ID);
            TestServer.Sql("INSERT INTO room_rights (userid, roomid) VALUES (@p0, @p1)", Holder, ID);
            using (Client A = new Client())
            using (Client B = new Client())
            using (Client C = new Client())
            {
                // The owner's entry brings @j and @o, the rights holder gets @j only, and the
                // visitor gets neither. The votes value 7 set above comes back in EY.
                List<string> Replies = A.Enter(Owner, ID);
                Assert.Contains("@S", Replies);
                Assert.Contains(Replies, Reply => Reply.StartsWith("Bf"));
                Assert.Contains("AEmodel_a\x02" + V(ID), Replies);
                Assert.Contains("EY" + V(7), Replies);
                Assert.Contains("@j", Replies);
                Assert.Contains("@o", Replies);
                Replies = B.Enter(HolderName, ID);
                Assert.Contains("@j", Replies);
                Assert.DoesNotContain("@o", Replies);
                Replies = C.Enter(Visitor, ID);
                Assert.DoesNotContain("@j", Replies);
                Assert.DoesNotContain("@o", Replies);
            }
        }

        [Fact]
        public void CW_LoadsTheRoom()
        {
            int VisitorID = TestServer.Member(out string Visitor);
            int OwnerID = TestServer.Member(out string Owner);
            int ID = Room(Owner, out _);
            using (Client A = new Client())
            using (Client B = new Client())
            {
                A.Enter(Visitor, ID);
                B.Enter(Owner, ID);
                A.Read("@\\");
                Assert.Contains(A.Messages(), Reply => Reply.StartsWith("@\\I" + V(OwnerID) + Owner + "\x02"));
                B.Send("CW");
                B.Read("GW");
                B.Read();
                List<string> Replies = B.Messages();
                // Both map messages, @_ and GV, start with the same map text.
                Assert.Contains(Replies, Reply => Reply.StartsWith("@_xxxxxxxxxxxx\rxxxx0"));
                Assert.Contains(Replies, Reply => Reply.StartsWith("GVxxxxxxxxxxxx\rxxxx0"));
                // After CW the user list holds the visitor first and the owner after.
                Assert.Contains(Replies, Reply => Reply.StartsWith("@\\J" + V(VisitorID) + Visitor + "\x02") && Reply.Contains(V(OwnerID) + Owner + "\x02"));
                Assert.Contains("@`H", Replies);
                Assert.Contains("@mH", Replies);
                Assert.Contains(Replies, Reply => Reply.StartsWith("@\\I" + V(OwnerID) + Owner + "\x02"));
                Assert.Contains("GWI" + V(ID) + "I", Replies);
                // Both users stand on 3,5. Only the second, the owner who entered last, carries
                // flatctrl useradmin.
                Assert.Contains("@b1 3,5,0,0,0/\r2 3,5,0,0,0/flatctrl useradmin/\r", Replies);
            }
        }

        [Fact]
        public void FA_FP_GiveTheRoomWithItsUsers()
        {
            TestServer.Member(out string Owner);
            int ID = Room(Owner, out string Name);
            using (Client Client = new Client())
            {
                Client.Enter(Owner, ID);
                Assert.Contains(V(ID) + "H" + Name + "\x02" + Owner + "\x02HI", Client.Ask("FA", "", "GF"));
                Assert.StartsWith(V(ID) + Name + "\u0002a room\x02HI", Client.Ask("FP", "", "GQ"));
            }
        }

        [Fact]
        public void FQ_SavesSettingsForTheOwnerOnly()
        {
            TestServer.Member(out string Owner);
            TestServer.Member(out string Visitor);
            int ID = Room(Owner, out _);
            string NewName = TestServer.Unique("n");
            // The name carries a trailing carriage return and the description is d\n1. The stored
            // row must show the name without the return and the description as d1.
            string Settings = V(ID) + Client.B64String(NewName + "\r") + Client.B64String("d\n1") + V(1) + "@@" + V(10) + "HHH" + V(3) + V(2) +
                Client.B64String("t1") + Client.B64String("t2") + "HA";
            using (Client A = new Client())
            using (Client B = new Client())
            {
                A.Enter(Owner, ID);
                A.Send("FQ", Settings);
                A.Read("GF");
                List<string> Replies = A.Messages();
                Assert.Contains("GS" + V(ID), Replies);
                Assert.Contains("GH" + V(ID), Replies);
                Assert.Contains(Replies, Reply => Reply.StartsWith("GF") && Reply.Contains(NewName + "\x02"));
                B.Enter(Visitor, ID);
                Assert.StartsWith(V(ID) + NewName + "\u0002d1\x02" + V(1) + V(2) + V(10), B.Ask("FP", "", "GQ"));
                // The visitor's FQ gets no GS, and the final row check shows the owner's values
                // survived it.
                B.Send("FQ", V(ID) + Client.B64String("zz") + Client.B64String("zz") + "H@@" + V(5) + "HHHHH" + "AH");
                B.Read();
                Assert.DoesNotContain(B.Messages(), Reply => Reply.StartsWith("GS"));
            }
            // Checked after both clients close: name, description d1, status 1, max users 10,
            // category 3, tags t1,t2 and the two pet flags must all match the owner's settings.
            Assert.Equal(1, TestServer.Value("SELECT COUNT(*) FROM rooms WHERE id = @p0 AND name = @p1 AND description = 'd1' AND status = 1 AND maxusers = 10 AND category = 3 AND tags = 't1,t2' AND enablepets = 0 AND otherpetseatfood = 1", ID, NewName));
        }

        [Fact]
        public void AK_WalksToOpenTilesAndTellsTheRoom()
        {
            TestServer.Member(out string Owner);
            TestServer.Member(out string Walker);
            int ID = Room(Owner, out _);
            using (Client A = new Client())
            using (Client B = new Client())
            {
                A.Enter(Owner, ID);
                B.Enter(Walker, ID);
                // The pause lets pending statuses go out before both queues are emptied, so only
                // statuses caused by the walk are checked.
                Thread.Sleep(600);
                A.Read();
                B.Read();
                A.Messages();
                B.Messages();
                B.Send("AK", V(5) + V(7));
                // B walks from 3,5 to 5,7 in two diagonal steps, each status naming the next tile
                // after mv, and the last status leaves B on 5,7.
                Thread.Sleep(2000);
                foreach (Client Client in new[] { A, B })
                {
                    Client.Read();
                    List<string> Statuses = Client.Messages().FindAll(Reply => Reply.StartsWith("@b"));
                    Assert.Contains("@b2 3,5,0,3,3/mv 4,6,0/\r", Statuses);
                    Assert.Contains("@b2 4,6,0,3,3/mv 5,7,0/\r", Statuses);
                    Assert.Equal("@b2 5,7,0,3,3/\r", Statuses[Statuses.Count - 1]);
                }
                // A walk to 0,0 must produce no status at all within a second.
                B.Send("AK", V(0) + V(0));
                Thread.Sleep(1000);
                B.Read();
                Assert.DoesNotContain(B.Messages(), Reply => Reply.StartsWith("@b"));
            }
        }

        [Fact]
        public void A_WaveReachesTheRoom()
        {
            TestServer.Member(out string Owner);
            TestServer.Member(out string Visitor);
            int ID = Room(Owner, out _);
            using (Client A = new Client())
            using (Client B = new Client())
            {
                A.Enter(Owner, ID);
                B.Enter(Visitor, ID);
                B.Messages();
                // The waver's own client gets Ga with I, and the other client must get the same
                // message.
                Assert.Equal("I", A.Ask("A^", "", "Ga"));
                B.Read("Ga");
                Assert.Contains("GaI", B.Messages());
            }
        }

        [Fact]
        public void B_WearsBadgesAndTellsTheRoom()
        {
            int ID = TestServer.Member(out string Name);
            TestServer.Member(out string Other);
            // A role number built from this member's id keeps its roles_badges row apart from
            // other members.
            int Role = 100000 + ID;
            TestServer.Sql("UPDATE members SET role = @p1 WHERE id = @p0", ID, Role);
            TestServer.Sql("INSERT INTO members_badges (userid, badgeid) VALUES (@p0, 'XA'), (@p0, 'XB')", ID);
            TestServer.Sql("INSERT INTO members_badges_active (userid, badgeid, slotid) VALUES (@p0, 'XC', 1)", ID);
            TestServer.Sql("INSERT INTO roles_badges (roleid, badgeid) VALUES (@p0, 'XR')", Role);
            int RoomID = Room(Name, out _);
            using (Client A = new Client())
            using (Client B = new Client())
            {
                A.Enter(Name, RoomID);
                B.Enter(Other, RoomID);
                B.Messages();
                // After wearing XA in slot 1 and XR in slot 2, the worn part lists exactly those
                // two, while the earlier worn XC stays in the full list.
                string Worn = "J" + V(1) + "XA\x02" + V(2) + "XR\x02";
                Assert.Equal(V(4) + "XA\x02XR\x02XB\x02XC\x02" + Worn, A.Ask("B^", V(1) + Client.B64String("XA") + V(2) + Client.B64String("XR"), "Ce"));
                B.Read("Cd");
                Assert.Contains("Cd" + V(ID) + Worn, B.Messages());
            }
            // Wearing the role badge XR does not add it to members_badges, which still holds only
            // the two owned badges.
            Assert.Equal(2, TestServer.Value("SELECT COUNT(*) FROM members_badges WHERE userid = @p0", ID));
        }
    }
}
