/*
 * Builds and reads the payload of a command: a 4-byte class id followed by parameter entries, each
 * a 4-byte id and a 4-byte value in BitConverter byte order. CommandMgr puts a 36-byte atom header
 * in front of Payload before sending. The byte[] constructor wraps a payload that already exists,
 * and the GetParameter methods find a value by scanning the ids in order.
 */
using System;
using System.Collections;

namespace Agilent.MicroArrayScanner.CommLib
{
    public class Command
    {
        public byte[] Payload
        {
            get;
            private set; 
        }
        public int ParamClass
        {
            get;
            private set;
        }
        public int NumParameters
        {
            get
            {
                // Assumes 8-byte id/value pairs after the class id; for example, a 20-byte payload
                // gives (20 - 4) / 8 = 2 parameters.
                return (Payload.Length - 4) / (sizeof(Int32) * 2);
            }
        }

        public Command(int paramClass)
        {
            Payload = BitConverter.GetBytes(paramClass);
            ParamClass = paramClass;
        }

        // Constructor for "mapped" commands
        public Command(byte[] payload)
        {
            // The payload is copied, so later changes to the caller's array do not affect this
            // command.
            Payload = new byte[payload.Length];
            payload.CopyTo(Payload, 0);
            ParamClass = BitConverter.ToInt32(Payload, 0);
        }

        #region AddParameter Methods
        public void AddParameter(int paramID, int value)
        {
            // Each add allocates a new array 8 bytes longer and copies the old one, so the cost of
            // an add grows with the payload.
            byte[] temp = new byte[Payload.Length + sizeof(Int32) * 2];
            Payload.CopyTo(temp, 0);
            BitConverter.GetBytes(paramID).CopyTo(temp, Payload.Length);
            BitConverter.GetBytes(value).CopyTo(temp, (Payload.Length + sizeof(Int32)));
            Payload = temp;
        }

        public void AddParameter(int paramID, float value)
        {
            byte[] temp = new byte[Payload.Length + sizeof(Int32) * 2];
            Payload.CopyTo(temp, 0);
            BitConverter.GetBytes(paramID).CopyTo(temp, Payload.Length);
            BitConverter.GetBytes(value).CopyTo(temp, (Payload.Length + sizeof(Int32)));

            Payload = temp;
        }

        public void AddParameter(int paramID, BitArray value)
        {
            byte[] temp = new byte[Payload.Length + sizeof(Int32) * 2];
            Payload.CopyTo(temp, 0);
            BitConverter.GetBytes(paramID).CopyTo(temp, Payload.Length);
            // BitArray.CopyTo packs the bits into bytes starting at the value slot; up to 32 bits
            // fit in the 4 bytes reserved here.
            value.CopyTo(temp, (Payload.Length + sizeof(Int32)));

            Payload = temp;
        }

        public void AddParameter(int paramID, int[] value)
        {
            // Writes the id and then every element back to back, 4 + 4n bytes, with no count
            // stored; for example, three ints add 16 bytes.
            byte[] temp = new byte[Payload.Length + value.Length * sizeof(Int32) + sizeof(Int32)];
            Payload.CopyTo(temp, 0);
            BitConverter.GetBytes(paramID).CopyTo(temp, Payload.Length);
            for (int i = 0; i < value.Length; i++)
            {
                BitConverter.GetBytes(value[i]).CopyTo(temp, (Payload.Length + sizeof(Int32)) + i * 4);
            }
            Payload = temp;
        }
        #endregion

        /// <summary>
        /// The index is zero-based and counts 8-byte pairs after the class id; for example, index 2
        /// reads at offset 4 + 16 = 20.
        /// </summary>
        public int GetParamID(int index)
        {
            // access command payload directly, as opposed to parsing a command object
            return BitConverter.ToInt32(Payload, sizeof(Int32) + index * (sizeof(Int32) * 2) );
        }

        #region GetParam
        // Takes a paramID as input, returns the corresponding parameter
        public float GetParameterFloat(int paramID)
        {
            return BitConverter.ToSingle(GetValueBytes(paramID), 0);
        }

        public Int32 GetParameterInt(int paramID)
        {
            return BitConverter.ToInt32(GetValueBytes(paramID), 0);
        }

        public BitArray GetParameterBitArray(int paramID)
        {
            return new BitArray(GetValueBytes(paramID));
        }


        private byte[] GetValueBytes(int paramID)
        {
            byte[] returnBytes = new byte[4];
            byte[] tempBytes = new byte[4];

            // Starts past the 4-byte class id at the start of the payload.
            int byteIndex = 4;

            // Iterate over the parameter IDs until the correct ID is found
            for (int count = 0; count < NumParameters; count++)
            {
                // get a parameter ID out of the byte stream
                tempBytes[0] = Payload[byteIndex];
                tempBytes[1] = Payload[byteIndex + 1];
                tempBytes[2] = Payload[byteIndex + 2];
                tempBytes[3] = Payload[byteIndex + 3];

                // The scan stops at the first match, so when an id appears twice only its first
                // value is returned.
                if (paramID == BitConverter.ToInt32(tempBytes, 0))
                {
                    // Found the right Param ID - now get it's value
                    byteIndex += 4;

                    returnBytes[0] = Payload[byteIndex];
                    returnBytes[1] = Payload[byteIndex + 1];
                    returnBytes[2] = Payload[byteIndex + 2];
                    returnBytes[3] = Payload[byteIndex + 3];

                    return returnBytes;
                }

                // Else move to the next param
                byteIndex += sizeof(Int32) + sizeof(Int32);       // skip past the value of the current param
            }
            // When the id is not found the result is null, and BitConverter and BitArray in the
            // public getters then throw ArgumentNullException.
            return null;
        }

        #endregion
    }
    
}
