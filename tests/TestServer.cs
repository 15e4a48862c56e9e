using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torpeedo.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torpeedo.Tests
{
    /// <summary>
    /// Starts the server once, as the program does, on the tests' settings and database, and adds
    /// the rows that a test needs.
    /// </summary>
    public static class TestServer
    {
        public static readonly int Port = 30001;
        private static int Counter = (int)(DateTime.Now.Ticks % 1000000) * 100;

        static TestServer()
        {
            new Thread(() => Environment.Main(new[] { "settings.ini" })) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && Environment.GetDatabase() == null; i++)
                Thread.Sleep(100);
            Thread.Sleep(300);
        }

        public static string V(int Value)
        {
            return Torpeedo.Net.Encoding.encodeVL64(Value);
        }

        public static string Unique(string Prefix)
        {
            return Prefix + Interlocked.Increment(ref Counter);
        }

        /// <summary>
        /// Runs SQL with the values given as @p0, @p1, ...; gives the last insert id.
        /// </summary>
        public static int Sql(string Query, params object[] Values)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                for (int i = 0; i < Values.Length; i++)
                    dbClient.AddParamWithValue("@p" + i, Values[i]);
                dbClient.ExecuteQuery(Query);
                return dbClient.ReadInt32("SELECT LAST_INSERT_ID()");
            }
        }

        public static int Value(string Query, params object[] Values)
        {
            using (DatabaseClient dbClient = Environment.GetDatabase().GetClient())
            {
                for (int i = 0; i < Values.Length; i++)
                    dbClient.AddParamWithValue("@p" + i, Values[i]);
                return dbClient.ReadInt32(Query);
            }
        }

        /// <summary>
        /// A new member; its ticket is its username.
        /// </summary>
        public static int Member(out string Name, int Credits = 100, int Pixels = 50, int Role = 1)
        {
            Name = Unique("member");
            return Sql("INSERT INTO members (username, figure, sex, mission, credits, pixels, role, ticket) VALUES (@p0, 'hd-180-1', 'M', 'hello', @p1, @p2, @p3, @p0)",
                Name, Credits, Pixels, Role);
        }

        /// <summary>
        /// A room of model a owned by that member.
        /// </summary>
        public static int Room(string Owner, out string Name)
        {
            Name = Unique("room");
            return Sql("INSERT INTO rooms (name, owner, description) VALUES (@p0, @p1, 'a room')", Name, Owner);
        }
    }

    /// <summary>
    /// A game client over TCP: frames messages as the client does and collects the replies.
    /// </summary>
    public class Client : IDisposable
    {
        private TcpClient Tcp = new TcpClient();
        private NetworkStream Stream;
        private StringBuilder Received = new StringBuilder();

        public Client()
        {
            Tcp.Connect("127.0.0.1", TestServer.Port);
            Stream = Tcp.GetStream();
        }

        public static string Frame(string Message)
        {
            return "@" + (char)(64 + Message.Length / 64) + (char)(64 + Message.Length % 64) + Message;
        }

        /// <summary>
        /// A string as the client sends it: two base-64 length characters, then the text.
        /// </summary>
        public static string B64String(string Text)
        {
            return Frame(Text).Substring(1);
        }

        public void SendRaw(string Data)
        {
            byte[] Bytes = System.Text.Encoding.UTF8.GetBytes(Data);
            Stream.Write(Bytes, 0, Bytes.Length);
        }

        public void Send(string ID, string Content = "")
        {
            SendRaw(Frame(ID + Content));
        }

        /// <summary>
        /// Reads until a whole message with the header has come, or for the time given when no
        /// header is; false when the server closed the connection.
        /// </summary>
        public bool Read(string Header = null, int Milliseconds = 3000)
        {
            byte[] Buffer = new byte[8192];
            DateTime End = DateTime.Now.AddMilliseconds(Header == null ? 500 : Milliseconds);
            while (DateTime.Now < End)
            {
                if (Header != null && ("\x01" + Received).Contains("\x01" + Header) && Received.ToString().EndsWith("\x01"))
                    return true;
                if (!Tcp.Client.Poll(50000, SelectMode.SelectRead))
                    continue;
                int Count = Tcp.Client.Receive(Buffer);
                if (Count == 0)
                    return false;
                Received.Append(System.Text.Encoding.UTF8.GetString(Buffer, 0, Count));
            }
            return true;
        }

        /// <summary>
        /// Takes the messages received so far, without their closing char 1.
        /// </summary>
        public List<string> Messages()
        {
            string All = Received.ToString();
            Received.Clear();
            List<string> Messages = new List<string>(All.Split((char)1));
            if (Messages[Messages.Count - 1] == "")
                Messages.RemoveAt(Messages.Count - 1);
            return Messages;
        }

        /// <summary>
        /// Sends, reads, and gives the body of the first reply with that header; null when none.
        /// </summary>
        public string Ask(string ID, string Content, string Header)
        {
            Messages();
            Send(ID, Content);
            Read(Header);
            return Messages().Find(Message => Message.StartsWith(Header))?.Substring(Header.Length);
        }

        /// <summary>
        /// Logs in and enters the room; gives the replies up to the room's votes.
        /// </summary>
        public List<string> Enter(string Ticket, int RoomID)
        {
            Login(Ticket);
            Send("FG", TestServer.V(RoomID) + "HHH");
            Read("EY");
            return Messages();
        }

        public void Login(string Ticket)
        {
            Send("F_", B64String(Ticket));
            Read("HS");
            Messages();
        }

        public void Dispose()
        {
            Tcp.Close();
        }
    }
}
