/*
 * Tests the pet messages over live clients: listing pets kept out of rooms, placing a pet,
 * fetching its details and commands, and teaching it through chat. It reuses Enter, NewRoom, Count
 * and Told from FurnitureTests and seeds every pet as rex through the Pet helper.
 */
using Xunit;
using static Torpeedo.Tests.FurnitureTests;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class PetTests
    {
        /// <summary>
        /// Room 0 keeps the pet out of every room.
        /// </summary>
        private static int Pet(int OwnerID, int Room = 0, int Level = 1, int Exp = 0)
        {
            return TestServer.Sql("INSERT INTO pets (ownerid, name, level, experience, roomid) VALUES (@p0, 'rex', @p1, @p2, @p3)",
                OwnerID, Level, Exp, Room);
        }

        [Fact]
        public void Nx_ListsPetsNotInARoom()
        {
            int ID = TestServer.Member(out string Name);
            int First = Pet(ID), Second = Pet(ID);
            // This third pet stands in a room, so nx must list only First and Second.
            Pet(ID, TestServer.Room(Name, out _));
            using (Client Client = new Client())
            {
                Client.Login(Name);
                // Each listed pet shows the same name, figure string and trailing 0.
                string Entry = "rex\x02" + "0 0 FFFFFF\x02" + V(0);
                Assert.Equal(V(2) + V(First) + Entry + V(Second) + Entry, Client.Ask("nx", "", "IX"));
            }
        }

        [Fact]
        public void Nz_PlacesOwnPet_NotAnothers()
        {
            int Room = NewRoom(out int OwnerID, out string Owner);
            int Rex = Pet(OwnerID);
            string Place = V(Rex) + V(7) + V(8);
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Enter(Client, Other, Owner, Room);
                // The non-owner's nz gets no I\ reply, and the pet stays out of the room.
                Assert.Null(Other.Ask("nz", Place, "I\\"));
                Assert.Equal(0, Count("pets WHERE id = @p0 AND roomid > 0", Rex));
                // The owner's nz shows the room the pet at 7,8 in a @\ entry, and the owner then
                // gets I\ with the pet id.
                Assert.StartsWith(V(1) + V(Rex) + "rex\x02" + "0 0 FFFFFF\x02\x02" + V(3) + V(7) + V(8), Told(Other, Client, "nz", Place, "@\\"));
                Client.Read("I\\");
                Assert.Contains("I\\" + V(Rex), Client.Messages());
                Assert.Equal(1, Count("pets WHERE id = @p0 AND roomid = @p1 AND x = 7 AND y = 8", Rex, Room));
            }
        }

        [Fact]
        public void Ny_SendsFiguresAndOwner()
        {
            int Room = NewRoom(out int OwnerID, out string Owner);
            int Rex = Pet(OwnerID, Room);
            using (Client Client = new Client())
            {
                Client.Enter(Owner, Room);
                // For a level 1 pet with no experience, the details end with the owner's id and
                // name.
                Assert.Equal(V(Rex) + "rex\x02" + V(1) + V(20) + V(0) + V(100) + V(100) + V(100) + V(100) + V(100) + "0 0 FFFFFF\x02" + V(6) + V(OwnerID) + V(0) + Owner + "\x02\x02",
                    Client.Ask("ny", V(Rex), "IY"));
            }
        }

        [Fact]
        public void NPipe_SendsKnownCommands()
        {
            int Rex = Pet(TestServer.Member(out string Name), 0, 3);
            using (Client Client = new Client())
            {
                Client.Login(Name);
                // A level 3 pet gets four commands, 0 to 3; the teaching test later shows a level
                // 2 pet getting three.
                Assert.Equal(V(Rex) + V(4) + V(0) + V(1) + V(2) + V(3), Client.Ask("n|", V(Rex), "I]"));
            }
        }

        [Fact]
        public void At_CommandEarnsExperience_ElseNothing()
        {
            int Room = NewRoom(out int OwnerID, out string Owner);
            int Rex = Pet(OwnerID, Room, 1, 90);
            using (Client Client = new Client())
            using (Client Other = new Client())
            {
                Enter(Client, Other, Owner, Room);
                // An unknown command and an unknown pet name give no Ia, and level and experience
                // stay at 1 and 90.
                Assert.Null(Told(Other, Client, "@t", Client.B64String("rex jump"), "Ia"));
                Assert.Null(Told(Other, Client, "@t", Client.B64String("nobody sit"), "Ia"));
                Assert.Equal(1, Count("pets WHERE id = @p0 AND level = 1 AND experience = 90", Rex));
                Client.Send("@t", Client.B64String("rex sit"));
                Other.Read("@X");
                // rex sit shows 10 in the Ia reply, and the chat is still spoken to the room as
                // @X.
                Assert.Contains("Ia" + V(Rex) + V(1) + V(10) + "\x01@X" + V(1) + Owner + ", ", string.Join("\x01", Other.Messages()));
                Client.Read("I]");
                // 90 plus 10 makes 100 experience and level 2. IZ carries the new level, and I]
                // then lists three commands, 0 to 2, to the owner.
                Assert.Contains("IZ" + V(Rex) + "rex\x02" + V(2) + "0 0 FFFFFF\x02" + V(0) + "\x01I]" + V(Rex) + V(3) + V(0) + V(1) + V(2), string.Join("\x01", Client.Messages()));
                Assert.Equal(1, Count("pets WHERE id = @p0 AND level = 2 AND experience = 100", Rex));
            }
        }
    }
}
