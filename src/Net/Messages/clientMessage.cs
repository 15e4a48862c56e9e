using System;

namespace Torpeedo.Net.Messages
{
    /// <summary>
    /// A message from the client: two characters of ID, then the content.
    /// </summary>
    public class clientMessage
    {
        public string ID;
        public string Content;

        public clientMessage(string Message)
        {
            this.ID = Message.Substring(0, 2);
            this.Content = Message.Substring(2);
        }

        /// <summary>
        /// The ID read as a base-64 number.
        /// </summary>
        public int decodedID
        {
            get
            {
                return Encoding.decodeB64(ID);
            }
        }
    }
}
