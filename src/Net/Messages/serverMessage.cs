/*
 * Builds an outgoing message: the header is fixed at construction, the body grows in call order
 * from text, decimal numbers, VL64 numbers or single characters, and ToString gives the form sent
 * to the client.
 */
using System;
using System.Text;

namespace Torpeedo.Net.Messages
{
    /// <summary>
    /// A message to the client: the header, the body, then char 1.
    /// </summary>
    public class serverMessage
    {
        private string Header;
        private StringBuilder Body = new StringBuilder();

        public serverMessage(string Header)
        {
            this.Header = Header;
        }

        public void Append(string Data)
        {
            Body.Append(Data);
        }

        /// <summary>
        /// Writes the number as decimal digits, unlike appendWiredVL64.
        /// </summary>
        public void Append(int Data)
        {
            Body.Append(Data);
        }

        public void appendWiredVL64(int Value)
        {
            Body.Append(Encoding.encodeVL64(Value));
        }

        public void appendChar(int Code)
        {
            Body.Append(Convert.ToChar(Code));
        }

        public override string ToString()
        {
            return Header + Body.ToString() + Convert.ToChar(1);
        }
    }
}
