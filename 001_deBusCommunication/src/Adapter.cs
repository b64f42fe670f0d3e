/*
 * Shared framing helpers for the bus link. They compute a two-byte checksum, escape and restore
 * the control bytes inside a frame, pick one reply frame out of a received byte stream, and turn a
 * reply's status byte into an exception. USBdeBus inherits them: checksum and escaping on send,
 * then searchAnswer, isErrorAnswer, restoreControlChars and a checksum compare on receive. Every
 * list must hold boxed bytes, since each element is cast to byte.
 */
using System;
using System.Collections;

namespace deBusCommunication
{
    public abstract class Adapter
    {
        #region special chars
        /// <summary>
        /// Outgoing frames start with SOC, replies are found by SOM, and both end with STOP. SHFT,
        /// SOM, SOC or STOP inside a frame travel as SHFT followed by the matching replacement
        /// byte.
        /// </summary>
        protected const byte SHFT = 0xF8;
        protected const byte SOM = 0xFB;
        protected const byte SOC = 0xFD;
        protected const byte STOP = 0xFE;
        protected const byte DUMMY = 0xFF;
        protected const byte SHFT_REPLACEMENT = 0x00;
        protected const byte SOM_REPLACEMENT = 0x01;
        protected const byte SOC_REPLACEMENT = 0x02;
        protected const byte STOP_REPLACEMENT = 0x03;
        protected const byte MAX_COUNTER = 0xF7;
        #endregion

        /// <summary>
        /// Runs three byte registers over the data and returns two of them. An empty list gives
        /// {0x00, 0x00}. Shifts bind tighter than XOR, and each result is cut to a byte. For the
        /// single byte 0x01 the loop ends with zV1 = 0x11, zV2 = 0x89 and zw3 = 0x11, so the result
        /// is {0x89, 0x11}.
        /// </summary>
        public byte[] createCRC(ArrayList data)
        {
            byte zV1 = 0x00, zV2 = 0x00, zw3 = 0x00;

            for (int i = 0; i < data.Count; i++)
            {
                // These three assignments swap zV2 and zw3, with zV1 as the temporary.
                zV1 = zV2;
                zV2 = zw3;                        
                zw3 = zV1;
                zV1 = (byte)((byte)data[i] ^ zw3);
                zV1 = (byte)(zV1 ^ zV1 << 4);  
                zV2 = (byte)(zV2 ^ zV1 >> 4);
                zV2 = (byte)(zV2 ^ zV1 << 3);
                zw3 = (byte)(zV1 ^ zV1 >> 5);
            }
            return new byte[] { zV2, zw3 };
        }

        /// <summary>
        /// Throws unless the byte at index 3 is 0x00, 0x34 or 0x2F. The message joins decimal
        /// values with '/': that byte, then byte 6 when there are more than six bytes. With at
        /// least twelve bytes it adds byte 7 and two little-endian 16-bit values from bytes 8–9 and
        /// 10–11. A list shorter than four fails on the index.
        /// </summary>
        public void isErrorAnswer(ArrayList cmd)
        {
            if ((byte)cmd[3] != 0x00 && (byte)cmd[3] != 0x34 && (byte)cmd[3] != 0x2F)
            {
                string errorString = cmd[3].ToString();
                if (cmd.Count > 6)
                    errorString =  errorString + "/" + cmd[6].ToString();
                if (cmd.Count >= 12)
                    errorString = errorString + "/" + cmd[7] + "/" + ((byte)cmd[9] << 8 | (byte)cmd[8]) + "/" + ((byte)cmd[11] << 8 | (byte)cmd[10]);
                throw new Exception(errorString);
            }
        }

        /// <summary>
        /// Returns the bytes between the first SOM and the next STOP, without either one, so FF FB
        /// 11 22 FE gives 11 22. An empty result means no complete frame: no SOM, no STOP after it,
        /// or a second SOM before the STOP.
        /// </summary>
        public ArrayList searchAnswer(ArrayList answer)
        {
            bool startOfMessage = false;
            ArrayList result = new ArrayList();
            for (int i = 0; i < answer.Count; i++)
            {
                byte temp = (byte)answer[i];
                if (temp == SOM && !startOfMessage)
                    startOfMessage = true;
                else if (temp == SOM && startOfMessage)
                {
                    result.Clear();
                    return result;
                }
                else if (startOfMessage)
                {
                    if (temp == STOP)
                        return result;
                    result.Add(temp);
                }

            }
            result.Clear();
            return result;
        }

        /// <summary>
        /// SHFT followed by a replacement code yields the original control byte, so F8 01 05
        /// becomes FB 05. A SHFT followed by any other byte drops both, and a trailing SHFT is
        /// dropped.
        /// </summary>
        public ArrayList restoreControlChars(ArrayList answer)
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < answer.Count; i++)
            {
                byte temp = (byte)answer[i];
                if (temp == SHFT)
                {
                    if (i < answer.Count - 1)
                    {
                        i++;
                        temp = (byte)answer[i];
                        switch (temp)
                        {
                            case SHFT_REPLACEMENT:
                                result.Add(SHFT);
                                break;
                            case SOM_REPLACEMENT:
                                result.Add(SOM);
                                break;
                            case SOC_REPLACEMENT:
                                result.Add(SOC);
                                break;
                            case STOP_REPLACEMENT:
                                result.Add(STOP);
                                break;
                        }
                    }
                    continue;
                }
                result.Add(temp);

            }
            return result;
        }

        /// <summary>
        /// Escapes only SHFT, SOC, SOM and STOP, and every other byte, DUMMY included, passes
        /// through. FB 05 becomes F8 01 05, so the output can grow.
        /// </summary>
        public ArrayList replaceControlChars(ArrayList command)
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < command.Count; i++)
            {
                switch ((byte)command[i])
                {
                    case SHFT:
                        result.Add(SHFT);
                        result.Add(SHFT_REPLACEMENT);
                        break;
                    case SOC:
                        result.Add(SHFT);
                        result.Add(SOC_REPLACEMENT);
                        break;
                    case SOM:
                        result.Add(SHFT);
                        result.Add(SOM_REPLACEMENT);
                        break;
                    case STOP:
                        result.Add(SHFT);
                        result.Add(STOP_REPLACEMENT);
                        break;
                    default:
                        result.Add(command[i]);
                        break;
                }
            }
            return result;
        }
    }
}
