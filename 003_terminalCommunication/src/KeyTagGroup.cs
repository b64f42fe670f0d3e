using System;

namespace terminalCommunication
{
	/// <summary>
	/// Summary description for KeyTagGroupTableStructure.
	/// </summary>
	public class KeyTagGroup
	{
		/// <summary>
		/// index in the list
		/// </summary>
		public int elementID        = 0x0000;
		/// <summary>
		/// max index in the list
		/// </summary>
		public int maxElementID     = 0x0000;
		/// <summary>
		/// the keytaggroupname in the system
		/// </summary>
		public String keyTagGroupName    = null;
		/// <summary>
		/// determines if the randomrelease is on or off
		/// 1 - release any keytag out of the list
		/// 0 - release only departments keytags
		/// </summary>
		public bool randomRelease;
		/// <summary>
		/// keytag gets released y keyout if there is
		/// no other reason for release like openup
		/// </summary>
		public bool immediateRelease;
		/// <summary>
		/// false means locking groupsize from changes
		/// by assigning new keytags to this group
		/// </summary>
		public bool expansionOfGroupMembers;
		/// <summary>
		/// size of the group for keyouts
		/// </summary>
		public short keyTagGroupSize ;
		/// <summary>
		/// list of assigned keytags to this keytaggroup
		/// </summary>
		public int[] lAssignedKeyTags;

		/// <summary>
		/// Returns the group name, which may be null.
		/// </summary>
		public override string ToString()
		{
			return keyTagGroupName;
		}
	}
}
