namespace terminalCommunication
{
	/// <summary>
	/// This is an enumeration for file operations
	/// </summary>
	public enum FileOperation:int
	{
		Read = 0x04, // 4
		Write = 0x05, // 5
		Open = 0x02, // 2
		Close = 0x03, // 3
		Clear = 0x07, // 7
		Format = 0x08, // 8
		/// <summary>
		/// database and version are not operations. openFile sends them as the last two bytes of an
		/// open request.
		/// </summary>
		database = 0x40, // 64
		version = 0x01 // 1
	}
}
