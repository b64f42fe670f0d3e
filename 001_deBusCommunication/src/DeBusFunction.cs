/*
 * Turns each device command into a request frame, sends it through the IComPortdeBus transport and
 * decodes the frame that comes back. Every command builds an ArrayList, calls transmitCommand and
 * reads the reply, where index 3 holds the status byte and payload starts at index 4. Each command
 * has an overload that passes a null errorCode. The status is copied only when the caller passes a
 * non-null value, so that initial value works as a request flag. Commands that return bool turn
 * any exception into false, including a non-hex address or a transport failure; the query commands
 * rethrow.
 */
using System;
using System.Collections;
using System.Linq;

namespace deBusCommunication
{
    /// <summary>
    /// Builds command frames for one bus device and decodes their replies. Every command starts
    /// with the device address parsed as hex, then the host address 0x11, then the command code.
    /// </summary>
    public class DeBusFunction : IDeBusFunction
    {
        /// <summary>
        /// USBdeBus passes itself here and caches the resulting instance, so all commands of one
        /// transport share it.
        /// </summary>
        private IComPortdeBus deBus;

        public DeBusFunction(IComPortdeBus deBus)
        {
            this.deBus = deBus;
        }

        /// <summary>
        /// Sends the one-byte command 0x01. True only means transmitCommand returned without
        /// throwing.
        /// </summary>
        public virtual bool reset(string busAddress)
        {
            byte? errorCode = null;
            return reset(busAddress, ref errorCode);
        }

        public virtual bool reset(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x01);
            try
            {
                // The address goes in front of the command code already added, and the host
                // address goes second. For address "1A" the frame is 1A 11 01.
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }

        public virtual bool reset(string busAddress, byte[] code)
        {
            byte? errorCode = null;
            return reset(busAddress, code, ref errorCode);
        }

        public virtual bool reset(string busAddress, byte[] code, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x01);
            // This check is outside the try, so a null code throws instead of returning false. A
            // code of exactly two bytes follows the command code, so address "1A" sends 1A 11 01
            // c0 c1. Any other length sends a plain reset.
            if (code.Length == 2)
            {
                cmd.Add(code[0]);
                cmd.Add(code[1]);
            }
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }

        public virtual IVersionReply getVersion(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x02);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                // Byte 2 of the reply must echo the command code 0x02; anything else is rejected
                // by an exception.
                if (answer[2] != 0x02)
                    throw new Exception();

                if (errorCode != null)
                    errorCode = answer[3];
                //serial number
                int serialNumber = answer[7] << 24 | answer[6] << 16 | answer[5] << 8 | answer[4];
                //device type
                int deviceType = answer[9] << 8 | answer[8];
                //firmware version
                String firmwareVersion = Convert.ToString(answer[11], 16) + "." + Convert.ToString(answer[10], 16).PadLeft(2, '0');
                //hardware version
                String hardwareVersion = Convert.ToString(answer[13], 16) + "." + Convert.ToString(answer[12], 16).PadLeft(2, '0');
                VersionReply version = null;
                // Reply length picks the constructor. Under 21 bytes only four fields are set.
                // From 21 to 27 bytes the coprocessor version and the five ASCII bytes 16–20 are
                // added. At 28 or more, bootloader, IO controller, coprocessor type and level are
                // added too. A reply shorter than 14 bytes fails on an index, and the exception is
                // rethrown.
                if (answer.Length >= 21)
                {
                    //coprocessor version
                    String coProcessorVersion = Convert.ToString(answer[15], 16) + "." + Convert.ToString(answer[14], 16).PadLeft(2, '0');
                    byte[] tempArray = new byte[5];
                    for (int i = 0; i < 5; i++)
                    {
                        tempArray[i] = answer[16 + i];
                    }
                    //language information
                    String languageInformation = System.Text.Encoding.ASCII.GetString(tempArray);
                    if (answer.Length >= 28)
                    {
                        //bootload version
                        String bootloaderVersion = Convert.ToString(answer[22], 16) + "." + Convert.ToString(answer[21], 16).PadLeft(2, '0');
                        String ioControllerVersion = Convert.ToString(answer[24], 16) + "." + Convert.ToString(answer[23], 16).PadLeft(2, '0');
                        //coprocessor type
                        int coprocessorType = answer[26] << 8 | answer[25];
                        //product level
                        int level = answer[27];
                        version = new VersionReply(serialNumber, deviceType, firmwareVersion, hardwareVersion, coProcessorVersion, languageInformation, bootloaderVersion, ioControllerVersion, coprocessorType, level);
                    }
                    else
                        version = new VersionReply(serialNumber, deviceType, firmwareVersion, hardwareVersion, coProcessorVersion, languageInformation);
                }
                else
                    version = new VersionReply(serialNumber, deviceType, firmwareVersion, hardwareVersion);
                return version;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public virtual IVersionReply getVersion(string busAddress)
        {
            try
            {
                byte? errorCode = null;
                return getVersion(busAddress, ref errorCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the same bytes 4–13 as getVersion but with command 0x03 and no check of the echoed
        /// code. Versions are not padded, so 0x01 and 0x05 give "1.5".
        /// </summary>
        public virtual IVersionReply getActive(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x03);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
                //serial number
                int serialNumber = answer[7] << 24 | answer[6] << 16 | answer[5] << 8 | answer[4];
                //device type
                int deviceType = answer[9] << 8 | answer[8];
                //firmware version
                String firmwareVersion = Convert.ToString(answer[11], 16) + "." + Convert.ToString(answer[10], 16);
                //hardware version
                String hardwareVersion = Convert.ToString(answer[13], 16) + "." + Convert.ToString(answer[12], 16);
                return new VersionReply(serialNumber, deviceType, firmwareVersion, hardwareVersion);
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        public virtual IVersionReply getActive(string busAddress)
        {
            byte? errorCode = null;
            return getActive(busAddress, ref errorCode);
        }


        public bool setAdr(IVersionReply version, string newBusAddress, string broadcastAdr)
        {
            byte? errorCode = null;
            return setAdr(version, newBusAddress, broadcastAdr, ref errorCode);
        }

        /// <summary>
        /// Goes to broadcastAdr instead of a device address and names the target by the serial
        /// number and device type from the given reply, both little-endian, then the new address.
        /// Serial 0x12345678, type 0x0010 and "2B" send 04 78 56 34 12 10 00 2B after the two
        /// address bytes. A null version returns false.
        /// </summary>
        public bool setAdr(IVersionReply version, string newBusAddress, string broadcastAdr, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x04);
            try
            {
                cmd.Insert(0, Convert.ToByte(broadcastAdr, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                cmd.Add((byte)version.SerialNumber);
                cmd.Add((byte)(version.SerialNumber >> 8));
                cmd.Add((byte)(version.SerialNumber >> 16));
                cmd.Add((byte)(version.SerialNumber >> 24));
                cmd.Add((byte)(version.DeviceType));
                cmd.Add((byte)(version.DeviceType >> 8));
                cmd.Add(Convert.ToByte(newBusAddress, 16));
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }

        public ITiming getTiming(string busAddress)
        {
            byte? errorCode = null;
            return getTiming(busAddress, ref errorCode);
        }

        /// <summary>
        /// Three little-endian 16-bit values from bytes 4–9 fill Timing in constructor order.
        /// Failures are rethrown as a new exception carrying only the original message.
        /// </summary>
        public ITiming getTiming(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x06);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
                int maxPollDiv8 = answer[5] << 8 | answer[4];
                int minBreakMilliSeconds = answer[7] << 8 | answer[6];
                int maxDcDcDelayMillisec = answer[9] << 8 | answer[8];
                return new Timing(maxPollDiv8, minBreakMilliSeconds, maxDcDcDelayMillisec);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public bool mode(byte modeType, byte[] data, string busAddress)
        {
            byte? errorCode = null;
            return mode(modeType, data, busAddress, ref errorCode);
        }

        /// <summary>
        /// Payload is modeType followed by each byte of data. Null data sends modeType alone.
        /// </summary>
        public bool mode(byte modeType, byte[] data, string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x0A);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                cmd.Add(modeType);
                if (data != null)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        cmd.Add(data[i]);
                    }

                }
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }

        public byte[] getStatus(string busAddress)
        {
            byte? errorCode = null;
            return getStatus(busAddress, ref errorCode);
        }

        /// <summary>
        /// Returns a copy of every reply byte after the status byte. A four-byte reply gives an
        /// empty array, and a shorter one throws.
        /// </summary>
        public byte[] getStatus(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x0D);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
                byte[] result = new byte[answer.Length - 4];
                Array.Copy(answer, 4, result, 0, answer.Length - 4);
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public bool resetStatus(string busAddress)
        {
            byte? errorCode = null;
            return resetStatus(busAddress, ref errorCode);
        }

        public bool resetStatus(string busAddress, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x0E);            
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool setOutputs(string busAddress, byte tim, byte os)
        {
            byte? errorCode = null;
            return setOutputs(busAddress, tim, os, ref errorCode);
        }

        /// <summary>
        /// Payload is tim then os, after command code 0x0F.
        /// </summary>
        public bool setOutputs(string busAddress, byte tim, byte os, ref byte? errorCode)
        {
            ArrayList cmd = new ArrayList();
            cmd.Add((byte)0x0F);
            try
            {
                cmd.Insert(0, Convert.ToByte(busAddress, 16));
                cmd.Insert(1, BusAdresses.HOSTADDRESS);
                cmd.Add(tim);
                cmd.Add(os);
                byte[] answer = deBus.transmitCommand((byte[])cmd.ToArray(typeof(byte)));
                if (errorCode != null)
                    errorCode = answer[3];
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
