namespace deBusCommunication
{
	/// <summary>
	/// IVersionReply
	/// </summary>
	public interface IVersionReply
	{
        /// <summary>
        /// Serial number of the instance
        /// </summary>
        int SerialNumber
        {
            // Returned by getVersion and getActive. Version strings are already formatted for
            // display.
            get;
        }

        /// <summary>
        /// Software version of the application in the devicein human-readable form
        /// </summary>
        string SoftwareVersion
        {
            get;
        }

        /// <summary>
        /// Hardware version of the device in human-readable form
        /// </summary>
        string HardwareVersion
        {
            get;
        }

        /// <summary>
        /// Type of the device
        /// </summary>
        int DeviceType
        {
            get;
        }

        /// <summary>
        /// Unique device ID (EUID)
        /// </summary>
        long DeviceID
        {
            // Held as a long, unlike SerialNumber and DeviceType, so an ID wider than 32 bits
            // fits.
            get;
        }

        /// <summary>
        /// Software version of the coprocessor in the device in human-readable form
        /// </summary>
        string CoProcessorVersion
        {
            get;
        }

        /// <summary>
        /// Language information (country code) string in human-readable form
        /// </summary>
        string LanguageInformation
        {
            get;
        }

        /// <summary>
        /// Version of the bootloader implementation string in human-readable form
        /// </summary>
        string BootloaderVersion
        {
            get;
        }

        /// <summary>
        /// IO controller version string in human-readable form
        /// </summary>
        string IOControllerVersion
        {
            get;
        }

        /// <summary>
        /// Type of coprocessor as coded in the reset register
        /// </summary>
        int CoProcessorType
        {
            get;
        }

        /// <summary>
        /// productlevel (0x00=invalid, 0x01 custom, 0x10=prototype, 0x0A=alpha pre-release, 0x0B=beta pre-release, 0x20=release preparations, 0xFF=released).
        /// </summary>
        int ProductLevel
        {
            // Holds one of the coded values listed above as an int. For example, 0xFF (255) means
            // released and 0x0A (10) means alpha.
            get;
        }
    }
}
