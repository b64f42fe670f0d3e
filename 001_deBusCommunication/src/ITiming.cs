namespace deBusCommunication
{
	/// <summary>
	/// Timing.
	/// </summary>
	public interface ITiming
	{
        /// <summary>
        /// MIN to MAX in U seconds, sending pollreqeust to device which not anwsered the broadcast
        /// </summary>
        int MaxPoll
        {
            // Returned by IDeBusFunction.getTiming. All three values are read-only.
            get;
        }

        /// <summary>
        /// min time for baudrate change
        /// </summary>
        int MinBRK
        {
            get;
        }

        /// <summary>
        /// min time for power up delay after reset
        /// </summary>
        int MaxDLY
        {
            get;
        }
    }
}
