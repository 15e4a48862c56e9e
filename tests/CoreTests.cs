/*
 * Tests connection handling and the session-level messages. That covers the policy answer, several
 * messages in one read, a message split over two writes, the connection cap, startup on a taken
 * port, settings, ticket login with role rights and bans, user and purse data, name checks,
 * unknown headers, badges and last-login storage. Tests talk to the server through Client and seed
 * or read rows through TestServer. Some also call userManager, roleManager, dataHandling and
 * gameConnectionManager directly, so they see the same connections and rows the server uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using Torpeedo.Habbo_Hotel.Sessions;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Net;
using Torpeedo.Storage;
using Xunit;
using static Torpeedo.Tests.TestServer;

namespace Torpeedo.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Listener_AnswersThePolicyRequestAndEveryMessageOfARead()
        {
            using (Client Client = new Client())
            {
                // The policy request is sent as raw text, not as a framed message, and its reply
                // must end with the closing policy tag and a null character.
                Client.SendRaw("<policy-file-request/>");
                Client.Read();
                Assert.EndsWith("</cross-domain-policy>\0", Client.Messages()[0]);

                // Two framed messages in one write must both be answered, in order, from a single
                // read.
                Client.SendRaw(Client.Frame("CN") + Client.Frame("F]"));
                Client.Read();
                List<string> Replies = Client.Messages();
                Assert.StartsWith("DA", Replies[0]);
                Assert.Equal("G{IH", Replies[1]);

                // A message split across two writes, 300 ms apart, must still be answered with DA
                // once both parts have arrived.
                Client.SendRaw("@@");
                Thread.Sleep(300);
                Client.SendRaw("BCN");
                Assert.True(Client.Read("DA"));
                Assert.StartsWith("DA", Client.Messages()[0]);
            }
        }

        [Fact]
        public void Listener_ClosesAConnectionPastTheMaximum()
        {
            List<Client> Clients = new List<Client>();
            try
            {
                bool Open = true;
                // The loop stops at the first client the server closes, or after eleven clients,
                // since it runs while the count is 0 to 10. The test passes only if one of the
                // first eleven is refused while the earliest client stays readable.
                while (Open && Clients.Count <= 10)
                {
                    Clients.Add(new Client());
                    Open = Clients[Clients.Count - 1].Read();
                }
                Assert.False(Open);
                Assert.True(Clients[0].Read());
            }
            finally
            {
                // Every client is disposed and the pause lets the server drop them before other
                // tests open their own connections.
                Clients.ForEach(Client => Client.Dispose());
                Thread.Sleep(300);
            }
        }

        [Fact]
        public void Start_ExitsWithAMessageWhenThePortIsTaken()
        {
            // Calls TestServer first, then starts a second server from settings.ini. That process
            // is expected to find the game port taken, exit with code 1 and print the listener
            // error line.
            TestServer.Value("SELECT 1");
            System.Diagnostics.Process Server = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("dotnet", "Torpeedo.dll settings.ini") { RedirectStandardOutput = true });
            string Output = Server.StandardOutput.ReadToEnd();
            Server.WaitForExit();
            Assert.Equal(1, Server.ExitCode);
            Assert.Contains("[ERROR] The game connection listener could not be started.", Output);
        }

        [Fact]
        public void CN_GetsTheSettings()
        {
            using (Client Client = new Client())
            {
                // The whole settings reply is compared as one string, so any change to the test
                // settings or their order fails here.
                Assert.Equal("QBHHIIKHJIPAHQAdd-MM-yyyySA\x02PBhotel-co.ukQB", Client.Ask("CN", "", "DA"));
            }
        }

        [Fact]
        public void Login_WithAGoodTicketSendsTheRightsAndSavesPixelsAndLastLogin()
        {
            string Own = TestServer.Unique("fuse_"), Higher = TestServer.Unique("fuse_");
            // Own goes to role 4 and Higher to role 6. For a member of role 5, the rights list
            // must take role 4's right and leave out role 6's.
            TestServer.Sql("INSERT INTO torpeedo_roles (role, fuse) VALUES (4, @p0), (6, @p1)", Own, Higher);
            int ID = TestServer.Member(out string Name, Pixels: 50, Role: 5);
            using (Client Client = new Client())
            {
                Client.Send("F_", Client.B64String(Name));
                Client.Read("HS");
                List<string> Replies = Client.Messages();
                // Only the first two characters of each reply are compared, which fixes the order
                // of the seven login replies ending with HS.
                Assert.Equal(new[] { "@B", "Db", "@C", "HE", "GG", "GJ", "HS" }, Replies.ConvertAll(Reply => Reply.Substring(0, 2)));
                Assert.Contains("fuse_login\x02", Replies[0]);
                Assert.Contains(Own + "\x02", Replies[0]);
                Assert.DoesNotContain(Higher, Replies[0]);
                Assert.Equal("GGH", Replies[4]);
                Assert.Equal("GJRGIhCJb[", Replies[5]);
            }
            // Pixels end at 70 for a member made with 50. LastLogin, read back through
            // userManager, must lie within a minute of now.
            Assert.Equal(70, TestServer.Value("SELECT pixels FROM members WHERE id = @p0", ID));
            Assert.True((DateTime.Now - new userManager().GetUser(ID).LastLogin).TotalMinutes < 1);
        }

        [Fact]
        public void Login_WithAnUnknownTicketOrABanEndsTheConnection()
        {
            using (Client Client = new Client())
            {
                // A unique ticket that no member holds must make the server close the connection.
                Client.Send("F_", Client.B64String(TestServer.Unique("nobody")));
                Assert.False(Client.Read());
            }
            int ID = TestServer.Member(out string Name);
            TestServer.Sql("INSERT INTO bans (userid, reason) VALUES (@p0, 'spamming')", ID);
            using (Client Client = new Client())
            {
                Client.Send("F_", Client.B64String(Name));
                // A banned member gets only the @c message carrying the ban reason before the
                // connection closes.
                Assert.False(Client.Read());
                Assert.Equal(new List<string> { "@cspamming" }, Client.Messages());
            }
        }

        [Fact]
        public void UserAndPurse_AreSent()
        {
            int ID = TestServer.Member(out string Name, Credits: 120, Pixels: 5);
            using (Client Client = new Client())
            {
                Client.Login(Name);
                Assert.Equal(ID + "\x02" + Name + "\x02hd-180-1\x02M\x02hello\x02H\x02HIPBK", Client.Ask("@G", "", "@E"));
                Client.Send("@H");
                Client.Read("Fd");
                // Credits come back as 120.0. Pixels show 25 for a member made with 5, the same 20
                // more seen in the login test.
                Assert.Equal(new List<string> { "@F120.0", "Fv" + V(25), "DzHH", "FdH" }, Client.Messages());
            }
        }

        [Fact]
        public void NameCheck_RefusesAMarkedName()
        {
            using (Client Client = new Client())
            {
                Assert.Equal("H", Client.Ask("@j", Client.B64String("plain"), "@d"));
                Assert.Equal("I", Client.Ask("@j", Client.B64String("odd¬name"), "@d"));
            }
        }

        [Fact]
        public void UnknownMessage_IsLoggedAndTheConnectionStaysOpen()
        {
            TextWriter Console = System.Console.Out;
            StringWriter Log = new StringWriter();
            // Console output goes to a synchronized in-memory writer for the test, and the
            // original writer is restored in finally.
            System.Console.SetOut(TextWriter.Synchronized(Log));
            try
            {
                using (Client Client = new Client())
                {
                    Client.Send("Zz");
                    // After the unknown header Zz, the same connection must still answer CN, which
                    // shows it stayed open.
                    Assert.NotNull(Client.Ask("CN", "", "DA"));
                }
            }
            finally
            {
                System.Console.SetOut(Console);
            }
            // The warning includes the header decoded by Encoding.decodeB64, so the expected text
            // is built with the same call.
            Assert.Contains("[WARNING] No message handler for message Zz (" + Encoding.decodeB64("Zz") + ")", Log.ToString());
        }

        [Fact]
        public void Badges_AreListedWithTheWornOnes()
        {
            int ID = TestServer.Member(out string Name, Role: 7);
            // Clearing role 7's badges first makes ROL its only role badge, whatever earlier runs
            // left.
            TestServer.Sql("DELETE FROM roles_badges WHERE roleid = 7");
            TestServer.Sql("INSERT INTO roles_badges (roleid, badgeid) VALUES (7, 'ROL')");
            TestServer.Sql("INSERT INTO members_badges (userid, badgeid) VALUES (@p0, 'OWN')", ID);
            TestServer.Sql("INSERT INTO members_badges_active (userid, badgeid, slotid) VALUES (@p0, 'ACT', 2)", ID);
            using (Client Client = new Client())
            {
                Client.Login(Name);
                // The first list shows ACT worn, ROL from the role and OWN owned, followed by the
                // worn entry for ACT.
                Assert.Equal("KACT\x02ROL\x02OWN\x02IJACT\x02", Client.Ask("B]", "", "Ce"));
                Assert.Equal(V(ID) + "IJACT\x02", Client.Ask("B_", "", "Cd"));
                // After B^ asks to wear OWN in slot 1, OWN replaces ACT as the worn entry, both in
                // the Ce list and in the later Cd reply.
                Assert.Equal("KOWN\x02ROL\u0002ACT\x02IIOWN\x02", Client.Ask("B^", V(1) + Client.B64String("OWN"), "Ce"));
                Assert.Equal(V(ID) + "IIOWN\x02", Client.Ask("B_", "", "Cd"));
            }
        }

        [Fact]
        public void LastLogin_ReadsBackOnAnyDayInAnyCulture()
        {
            int ID = TestServer.Member(out string Name);
            CultureInfo Culture = CultureInfo.CurrentCulture;
            // The round trip runs under en-US and the original culture is restored in finally. The
            // 25th cannot be read as a month, so a day-month mix-up in the stored text would fail.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                userManager Users = new userManager();
                User User = Users.GetUser(ID);
                User.LastLogin = new DateTime(2026, 1, 25, 13, 5, 9);
                Users.UpdateUser(User);
                Assert.Equal(User.LastLogin, Users.GetUser(ID).LastLogin);
            }
            finally
            {
                CultureInfo.CurrentCulture = Culture;
            }
        }

        [Fact]
        public void PublicCalls_FindMembersRightsConnectionsAndSendErrors()
        {
            int ID = TestServer.Member(out string Name, Role: 3);
            int RoomID = TestServer.Room(Name, out _);
            userManager Users = new userManager();
            Assert.Equal(ID, Users.GetUserIDbyUsername(Name));
            Assert.Equal(ID, Users.GetbyUsername(Name).userID);
            Assert.True(Users.UsernameExists(Name));
            Assert.False(Users.UsernameExists(TestServer.Unique("nobody")));

            roleManager Roles = new roleManager();
            // Role 3 must carry fuse_login. The two-argument HasRight is false for this room until
            // a room_rights row for the member and room is inserted.
            Assert.True(Roles.HasRight(3, ID, "fuse_login"));
            Assert.False(Roles.HasRight(RoomID, ID));
            TestServer.Sql("INSERT INTO room_rights (userid, roomid) VALUES (@p0, @p1)", ID, RoomID);
            Assert.True(Roles.HasRight(RoomID, ID));

            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                DataTable Table = dbClient.ReadDataSet("SELECT 'a' AS s, 5 AS n UNION ALL SELECT 'b', 7").Tables[0];
                // dColToArray with one argument gives the column as strings; the overload with a
                // second argument gives the ints 5 and 7.
                Assert.Equal(new[] { "a", "b" }, dataHandling.dColToArray(Table.Columns[0]));
                Assert.Equal(new[] { "5", "7" }, dataHandling.dColToArray(Table.Columns[1]));
                Assert.Equal(new[] { 5, 7 }, dataHandling.dColToArray(Table.Columns[1], null));
            }

            Client Client = new Client();
            Client.Ask("CN", "", "DA");
            // Counts down from 100000 to the highest id getConnection resolves, which the test
            // takes as the client it just opened.
            int Newest = 100000;
            while (gameConnectionManager.getConnection(Newest) == null)
                Newest--;
            gameConnectionManager.getConnection(Newest).messageHandler.sendLocalError("oops");
            Client.Read("@a");
            Assert.Contains("@aoops", Client.Messages());
            Client.Dispose();
            Thread.Sleep(300);
            // Once the client is disposed and 300 ms have passed, that connection id must no
            // longer resolve.
            Assert.Null(gameConnectionManager.getConnection(Newest));
        }
    }
}
