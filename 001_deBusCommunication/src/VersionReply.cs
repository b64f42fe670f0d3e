/*
 * Holds the fields decoded from a version reply. The three constructors match the reply lengths
 * handled by DeBusFunction.getVersion: basic fields only, then coprocessor version and language
 * text, then the full set. Fields a constructor does not receive stay null for strings and 0 for
 * numbers. Each constructor derives DeviceID from type and serial in the same way.
 */
using System;

namespace deBusCommunication
{
    class VersionReply : IVersionReply
    {
        private int serialNumber;
        public int SerialNumber
        {
            get { return serialNumber; }
        }
        private string softwareVersion;
        /// <summary>
        /// Filled from the fw argument, which getVersion forms as the firmware string such as
        /// "1.05".
        /// </summary>
        public string SoftwareVersion
        {
            get { return softwareVersion; }
        }
        private string hardwareVersion;
        public string HardwareVersion
        {
            get { return hardwareVersion; }
        }
        private int deviceType;
        public int DeviceType
        {
            get { return deviceType; }
        }
        private long deviceID;
        public long DeviceID
        {
            get { return deviceID; }
        }
        private string coProcessorVersion;
        public string CoProcessorVersion
        {
            get { return coProcessorVersion; }
        }
        private string languageInformation;
        public string LanguageInformation
        {
            get { return languageInformation; }
        }
        private string bootloaderVersion;
        public string BootloaderVersion
        {
            get { return bootloaderVersion; }
        }
        private string ioControllerVersion;
        public string IOControllerVersion
        {
            get { return ioControllerVersion; }
        }
        private int coProcessorType;
        public int CoProcessorType
        {
            get { return coProcessorType; }
        }
        private int productLevel;
        public int ProductLevel
        {
            get { return productLevel; }
        }

        public VersionReply(int serial, int type, String fw, String hw)
        {
            serialNumber = serial;
            deviceType = type;
            softwareVersion = fw;
            hardwareVersion = hw;
            // DeviceID packs the device type into the high 32 bits and the serial into the low 32,
            // taken unsigned. Type 0x10 with serial 5 gives 0x0000001000000005.
            deviceID = (long)deviceType << 32 | (uint)serialNumber;
        }

        public VersionReply(int serial, int type, String fw, String hw, String cpv, String lng)
        {
            serialNumber = serial;
            deviceType = type;
            softwareVersion = fw;
            hardwareVersion = hw;
            // The uint cast keeps a negative serial from spreading into the type half: serial -1
            // with type 2 gives 0x00000002FFFFFFFF.
            deviceID = (long)deviceType << 32 | (uint)serialNumber;
            coProcessorVersion = cpv;
            languageInformation = lng;
        }

        /// <summary>
        /// Used for replies of 28 bytes or more. ibl and iov fill BootloaderVersion and
        /// IOControllerVersion, and cpt and lev fill CoProcessorType and ProductLevel.
        /// </summary>
        public VersionReply(int serial, int type, String fw, String hw, String cpv, String lng, String ibl, String iov, int cpt, int lev)
        {
            serialNumber = serial;
            deviceType = type;
            softwareVersion = fw;
            hardwareVersion = hw;
            deviceID = (long)deviceType << 32 | (uint)serialNumber;
            coProcessorVersion = cpv;
            languageInformation = lng;
            bootloaderVersion = ibl;
            ioControllerVersion = iov;
            coProcessorType = cpt;
            productLevel = lev;
        }
    }
}
