using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Torpeedo.Net.Messages;

namespace Torpeedo.Net
{
    /// <summary>
    /// Connection for one game client.
    /// </summary>
    public class gameConnection
    {
        internal int connectionID;
        private Socket Socket;
        private byte[] dataBuffer;
        /// <summary>
        /// The start of a message whose header or body has not all arrived yet.
        /// </summary>
        private string restData = "";
        private clientMessage lastMessage;
        public gameMessageHandler messageHandler;
        internal Torpeedo.Habbo_Hotel.Users.User Session;

        /// <summary>
        /// Client IP (without Port).
        /// </summary>
        internal string IP
        {
            get
            {
                return Socket.RemoteEndPoint.ToString().Split(':')[0];
            }
        }


        /// <summary>
        /// Creates a new game connection for client.
        /// </summary>
        public gameConnection(int connectionID, Socket Socket)
        {
            this.connectionID = connectionID;
            this.Socket = Socket;
            // One receive reads at most 1024 bytes.
            this.dataBuffer = new byte[1024];
            this.messageHandler = new gameMessageHandler(this);
        }


        /// <summary>
        /// Starts reading, once the connection manager holds the connection.
        /// </summary>
        internal void Start()
        {
            try
            {
                // Starts the first read; each dataArrival starts the next one.
                Socket.BeginReceive(dataBuffer, 0, dataBuffer.Length, SocketFlags.None,
                    new AsyncCallback(dataArrival), null);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Sends a message to the client with this game connection.
        /// </summary>
        internal void sendMessage(string Message)
        {
            try
            {
                // The same Encoding.Default is used to decode incoming data, so characters map
                // back and forth the same way.
                byte[] Data = System.Text.Encoding.Default.GetBytes(Message);
                Socket.BeginSend(Data, 0, Data.Length, SocketFlags.None, 
                    new AsyncCallback(sentMessage), null);
            }
            catch
            {
                // Any send failure ends the connection.
                gameConnectionManager.endConnection(this);
            }
        }


        /// <summary>
        /// Sends a message to the client with this game connection.
        /// </summary>
        internal void sendMessage(serverMessage Message)
        {
            sendMessage(Message.ToString());
            Environment.GetLog().writeServerMessage(this.connectionID, Message);
        }


        /// <summary>
        /// Called when message has been sent to client.
        /// </summary>
        private void sentMessage(IAsyncResult iAr)
        {
            try
            {
                Socket.EndSend(iAr);
            }
            catch
            {
                gameConnectionManager.endConnection(this);
            }
        }


        /// <summary>
        /// Data arrived from client.
        /// </summary>
        private void dataArrival(IAsyncResult iAr)
        {
            try
            {
                int bytesReceived = Socket.EndReceive(iAr);
                // EndReceive returns 0 when the client has closed, which gives an empty Packet.
                string Packet = System.Text.Encoding.Default.GetString(dataBuffer, 0, bytesReceived);
                string restPacket = restData + Packet;

                // A read that contains char 1, 2, 5 or 9, or that is empty, ends the connection
                // before anything is handled.
                if (Packet.Contains(Convert.ToChar(01)) || Packet.Contains(Convert.ToChar(02)) 
                    || Packet.Contains(Convert.ToChar(05)) || Packet.Contains(Convert.ToChar(09))
                    || Packet.Length == 0)
                {
                    gameConnectionManager.endConnection(this);
                    return;
                }

                //send firstPolicy file.
                if (restPacket.StartsWith("<policy-file-request/>"))
                {
                    // The reply ends with a NUL char. Anything else in the same read as the
                    // request is dropped.
                    sendMessage("<?xml version=\"1.0\"?>\r\n<!DOCTYPE cross-domain-policy SYSTEM \"/xml/dtds/cross-domain-policy.dtd\">\r\n<cross-domain-policy>\r\n <allow-access-from domain=\"*\" to-ports=\"1-40000\" />\r\n</cross-domain-policy>" + Convert.ToChar(0));
                    Environment.GetLog().writeInformation("Sent XML cross-domain-policy file to connection [" + connectionID + "].");
                    restPacket = "";
                }

                // Each message is one prefix char, a two-char B64 length, then a body of that
                // length. If the length decodes to 5, the next message starts at index 8.
                while (restPacket.Length >= 3)
                {

                    // A remainder shorter than its header or body is kept for the next read.
                    int messageLength = Encoding.decodeB64(restPacket.Substring(1, 2));
                    if (restPacket.Length < messageLength + 3)
                        break;

                    // Messages without the "@@" start are skipped by their length without being
                    // handled.
                    if (restPacket.StartsWith("@@"))
                    {
                        lastMessage = new clientMessage(restPacket.Substring(3, messageLength));
                        messageHandler.Handle(lastMessage);
                    }

                    restPacket = restPacket.Substring(messageLength + 3);
                    
                }
                restData = restPacket;
                // The next read starts only after every message in this read has been handled.
                Socket.BeginReceive(dataBuffer, 0, dataBuffer.Length, SocketFlags.None,
                    new AsyncCallback(dataArrival), null);
            }
            catch (Exception)
            {
                gameConnectionManager.endConnection(this);
            }
        }


        /// <summary>
        /// Shouldn't be called by anything but the connection manager.
        /// </summary>
        internal void Close(SocketShutdown How)
        {
            try
            {
                // Errors are swallowed because the socket may already be shut down or closed.
                Socket.Shutdown(How);
                Socket.Close();
            }
            catch
            {
            }
        }
    }
}
