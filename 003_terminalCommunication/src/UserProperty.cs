using System;

namespace terminalCommunication
{
	/// <summary>
	/// Summary description for UserLists.
	/// </summary>
	public class UserProperty
	{
		/// <summary>
		/// index in the userproperties
		/// used to identify the dataset as equal
		/// to the userlist
		/// </summary>
		public int userIndex                       = 0x00;
		/// <summary>
		/// extended byte for the future to be used
		/// like an user counter or measuring indicator
		/// </summary>
		public byte objectCounter                   = 0x00;
		/// <summary>
		/// an array containing the IDs to
		/// the keytags assigned to this user
		/// </summary>
		public int[] lAssignedKeyTags;
		/// <summary>
		/// an array used in a temporary base
		/// used to update data in the client since
		/// there may have been deletions
		/// </summary>
		public int[] _lAssignedKeyTagSlots;
		/// <summary>
		/// an array containing IDs to the
		/// timeprofiles assigned to this user
		/// </summary>
		public int[] lAssignedTimeProfiles;
		/// <summary>
		/// an array containing IDs for the keytag restrictions
		/// assigned to this user
		/// </summary>
		public int[] lAssignedKeyTagRestriction;
		/// <summary>
		/// an array containing data to update the client
		/// since there could have occured deletions while being
		/// offline
		/// </summary>
		public int[] _lAssignedKeyTagRestrictionSlots;

		//user and keytaggroups
		public int[] lAssignedWDTimeRestriction;
		/// <summary>
		/// Plain arrays with no length rules; null is allowed and toString skips these.
		/// </summary>
		public int[] lAssignedUserID;
		public int[] lAssignedKeyTagGroupID;

		/// <summary>
		/// Only key tags and time profiles are included, so this cannot tell two records apart by
		/// other assignments.
		/// </summary>
		public string toString()
		{
			String returner = userIndex + "";
			if (lAssignedKeyTags != null)
			{
				for(int i=0; i < lAssignedKeyTags.Length; i++)
				{
					returner += "," + lAssignedKeyTags[i];
				}
			}
			if (lAssignedTimeProfiles != null)
			{
				for(int i=0; i < lAssignedTimeProfiles.Length; i++)
				{
					returner += "," + lAssignedTimeProfiles[i];
				}
			}
			return returner;
		}
	}
}
