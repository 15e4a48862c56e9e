/*
 * Runs the TCP listener for game clients and owns the table of live gameConnection objects keyed
 * by id. Listen must run first, because it creates the listener and the Connections dictionary
 * that every other method uses. Accepted sockets are refused once the limit is reached and are
 * otherwise wrapped in a gameConnection, registered and started; endConnection closes and
 * unregisters them, and getConnection looks them up.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Torpeedo.Core;

namespace Torpeedo.Net
{
    /// <summary>
    /// Manages all client(s) game connections and listens for new connections.
    /// </summary>
    public static class gameConnectionManager
    {
        static private Socket Listener;
        /// <summary>
        /// connectionCounter only grows, so ids start at 1 and are not reused after a connection
        /// ends.
        /// </summary>
        static private int maxConnections, connectionCounter = 0;
        /// <summary>
        /// Shared by Listen, the accept callback and the connections' own threads; changed and
        /// looked up only under a lock on it.
        /// </summary>
        static private Dictionary<int, gameConnection> Connections;


        /// <summary>
        /// Binds to every IPv4 address on Port and starts the first asynchronous accept. Returns
        /// false and logs a warning if any step throws, for example when the port is already bound.
        /// </summary>
        static public bool Listen(int Port, int MaxConnections, int backLog)
        {
            try
            {
                Environment.GetLog().writeLine("Starting up game connection listener on port " + Port + "...");

                Listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Listener.Bind(new IPEndPoint(IPAddress.Any, Port));
                Listener.Listen(backLog);
                Connections = new Dictionary<int, gameConnection>();
                maxConnections = MaxConnections;

                Listener.BeginAccept(new AsyncCallback(connectionRequest), Listener);

                Environment.GetLog().writeLine("Game connection listener running on port " + Port + ".");
                Environment.GetLog().writeLine("Max simultaneous connections is " + MaxConnections + ".");
                Environment.GetLog().writeLine("Max length of connection request queue (backlog) is " + backLog + ".");

                return true;
            }
            catch
            {
                Environment.GetLog().writeWarning("Failed to set up game connection listener on port " + Port + 
                    ". Port could be in use etc.");
                return false;
            }
        }


        /// <summary>
        /// Accept callback. The BeginAccept after the try block runs whether or not this accept
        /// failed, so one bad request does not stop the listener.
        /// </summary>
        static private void connectionRequest(IAsyncResult iAr)
        {
            try
            {
                Socket newClient = Listener.EndAccept(iAr);
                string IP = newClient.RemoteEndPoint.ToString().Split(':')[0];
                // With maxConnections at 100 and 100 live connections, the 101st socket is closed
                // at once and no gameConnection is made for it.
                if (Connections.Count >= maxConnections)
                {
                    newClient.Close();
                    Environment.GetLog().writeLine("Refused connection request from "+IP+", because the max amount of simultaneous " +
                        "connections (" + maxConnections + ") has been reached.");
                }
                else
                {
                    createConnection(newClient);
                }
            }
            catch(Exception s)
            {
                Environment.GetLog().writeError(s.Message);
            }

            Listener.BeginAccept(new AsyncCallback(connectionRequest), Listener);
        }


        /// <summary>
        /// The connection is added to the dictionary before Start, so a failure on its first
        /// receive already finds it there in endConnection. Any exception here is swallowed.
        /// </summary>
        static private void createConnection(Socket newClient)
        {
            try
            {
                connectionCounter++;
                gameConnection newConnection = new gameConnection(connectionCounter, newClient);
                lock (Connections)
                    Connections.Add(newConnection.connectionID, newConnection);
                newConnection.Start();

                Environment.GetLog().writeLine("Created connection (" + newConnection.connectionID + ") for "
                    + newConnection.IP + ".");
            }
            catch
            {
            }
        }


        static public void endConnection(gameConnection Connection)
        {
            // Send and receive failures can both call this, from different threads; the key check
            // under the lock makes sure the socket is closed and removed only once.
            lock (Connections)
            {
                if (Connections.ContainsKey(Connection.connectionID))
                {
                    Environment.GetLog().writeLine("Ended connection " + Connection.connectionID +
                        "["+Connection.IP+"]");
                    Connection.Close(SocketShutdown.Both);
                    Connections.Remove(Connection.connectionID);
                }
            }
        }


        /// <summary>
        /// Returns null rather than throwing for an unknown or already ended id.
        /// </summary>
        static public gameConnection getConnection(int connectionID)
        {
            lock (Connections)
            {
                if (Connections.ContainsKey(connectionID))
                    return Connections[connectionID];
                else
                    return null;
            }
        }
    }
}
