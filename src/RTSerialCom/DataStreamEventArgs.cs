using System;

namespace PmtAgentUtility.RTSerialCom
{
    /// <summary>Порция байтов, принятая из последовательного порта</summary>
    public class DataStreamEventArgs : EventArgs
    {
        public DataStreamEventArgs(byte[] response)
        {
            Response = response;
        }

        /// <summary>
        /// Bytes as they arrived; a chunk may hold part of a frame or more than one.
        /// </summary>
        public byte[] Response { get; private set; }
    }
}
