/*
 * Holds one message as an ordered list of byte-array frames plus an optional address, with indexed
 * frame access and a hex dump of both for logging.
 */
using System.Collections.Generic;
using System.Text;

namespace NorsaRex.ClientAPI.ProtoMQ
{
    public class Message
    {
        public List<byte[]> Data;
        public byte[] Address;

        public Message(List<byte[]> data, byte[] address = null)
        {
            Data = data;
            Address = address;
        }

        /// <summary>
        /// Wraps a single buffer as a one-frame list, so indexer access at 0 returns it.
        /// </summary>
        public Message(byte[] data, byte[] address = null)
        {
            Data = new List<byte[]> { data };
            Address = address;
        }

        public byte[] this[int i]
        {
            get
            {
                return Data[i];
            }
        }

        public override string ToString()
        {
            StringBuilder retStr = new StringBuilder();

            // A null address prints as "address=null"; each frame then adds " packetN=hex", e.g. "
            // packet0=…" for the first frame.
            retStr.AppendFormat("address={0}", Address == null ? "null" : Extensions.bin2hex(Address));

            for (int i = 0; i < Data.Count; i++)
            {
                retStr.AppendFormat(" packet{0}={1}", i, Extensions.bin2hex(Data[i]));
            }

            return retStr.ToString();
        }
    }
}
