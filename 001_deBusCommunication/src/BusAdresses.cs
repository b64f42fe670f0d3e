using System;
using System.Collections;

namespace deBusCommunication
{
    /// <summary>
    /// BusAdresses
    /// </summary>
    public class BusAdresses
    {
        /// <summary>
        /// sending a broadcast message ( for example a reset commando) to all slave devices;
        /// </summary>
        public const byte BROADCASTADDRESS = 0;
        /// <summary>
        /// address of the deBus master
        /// </summary>
        public const byte HOSTADDRESS = 17;

        public const byte DIDMULTICAST = 0;

        /// <summary>
        /// adress1 = 1 to 14, adress2 > 0 : individual adress
        /// </summary>
        private const byte Individual = 0;
        /// <summary>
        /// adress1 = 1 to 14, adress2 = 0 : multicast-adress
        /// </summary>
        private const byte Multicast = 1;
        /// <summary>
        /// adress1 = 0, adress2 = 0 : broadcast-address
        /// </summary>
        private const byte Broadcast = 2;
        /// <summary>
        /// adress1 = 0 or 15, adress2 > 0 : Reserved individual adress
        /// </summary>
        private const byte ReservedIndividual = 3;
        /// <summary>
        /// adress1 = 0 or 15, adress2 = 0 : Reserved modbus compatible multicast-adress
        /// </summary>
        private const byte ReservedMulticast = 4;
        /// <summary>
        /// adress1 = 15, adress2 = 15 : Reserved for test devices.
        /// </summary>
        private const byte ReservedForTest = 5;

        /// <summary>
        /// Range of possible addresses
        /// </summary>
        private const short ADDRESRANGE = 256;
        /// <summary>
        /// Range of possible device IDs (DIDs)
        /// </summary>
        private const byte DIDRANGE = 16;
        /// <summary>
        /// Range of est possible groups.
        /// </summary>
        private const byte GROUPRANGE = 16;

        /// <summary>
        /// Holds one type code per possible 8-bit address. The index is high nibble * 16 + low
        /// nibble.
        /// </summary>
        private byte[] addressTypes;

        public BusAdresses()
        {
            initAddressTypes();
        }

        private void initAddressTypes()
        {
            addressTypes = new byte[ADDRESRANGE];
            // i is the high nibble and j the low nibble. For example, i = 3 and j = 5 give index 3
            // * 16 + 5 = 53 = 0x35.
            for (byte i = 0; i < DIDRANGE; i++)
            {
                for (byte j = 0; j < GROUPRANGE; j++)
                {
                    // Order matters here. 0x00 and 0xFF must be matched before the general rules
                    // for rows 0 and 15, which would otherwise classify them as reserved multicast
                    // and reserved individual.
                    if (i == 0 && j == 0)
                    {
                        addressTypes[i * GROUPRANGE + j] = Broadcast;
                    }
                    else if (i == 0x0F && j == 0x0F)
                    {
                        addressTypes[i * GROUPRANGE + j] = ReservedForTest;
                    }
                    else if ((i == 0 || i == 0x0F) && j != 0)
                    {
                        addressTypes[i * GROUPRANGE + j] = ReservedIndividual;
                    }
                    else if ((i == 0 || i == 0x0F) && j == 0)
                    {
                        addressTypes[i * GROUPRANGE + j] = ReservedMulticast;
                    }
                    else if (j == 0)
                    {
                        addressTypes[i * GROUPRANGE + j] = Multicast;
                    }
                    else
                    {
                        addressTypes[i * GROUPRANGE + j] = Individual;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns, in ascending order, every address with a high nibble from 1 to 14 and a low
        /// nibble from 1 to 15. That is 14 * 15 = 210 entries.
        /// </summary>
        public byte[] getIndividualAdresses()
        {
            ArrayList resultArray = new ArrayList();
            for (int i = 0; i < ADDRESRANGE; i++)
            {
                if (addressTypes[i] == Individual)
                {
                    resultArray.Add((byte)i);
                }
            }
            // ToArray(typeof(byte)) only works because every element was added as a boxed byte. An
            // element of another type would make it throw.
            return (byte[])resultArray.ToArray(typeof(byte));
        }

    }
}
