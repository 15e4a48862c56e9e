/*
 * Writes every log line straight to the console. The info, warning and error forms only add a tag
 * in front, and the message forms show the connection id with an arrow: --> for a message from the
 * client, <-- for one sent to it.
 */
using System;
using Torpeedo.Net.Messages;

namespace Torpeedo.Core
{
    /// <summary>
    /// Writes the server's log to the console.
    /// </summary>
    public class Logging
    {
        public void writeLine(string Line)
        {
            Console.WriteLine(Line);
        }

        public void writeInformation(string Line)
        {
            Console.WriteLine("[INFO] " + Line);
        }

        public void writeWarning(string Line)
        {
            Console.WriteLine("[WARNING] " + Line);
        }

        public void writeError(string Line)
        {
            Console.WriteLine("[ERROR] " + Line);
        }

        public void writeClientMessage(int connectionID, clientMessage Message)
        {
            // The message's ID and content are joined with no separator between them.
            Console.WriteLine("[" + connectionID + "] --> " + Message.ID + Message.Content);
        }

        public void writeServerMessage(int connectionID, serverMessage Message)
        {
            Console.WriteLine("[" + connectionID + "] <-- " + Message.ToString());
        }
    }
}
