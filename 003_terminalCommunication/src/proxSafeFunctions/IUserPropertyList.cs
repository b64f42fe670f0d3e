/*
 * Declares per-user property access: read one property by user and object counter, or all of one
 * user's properties. Write and delete both return the reply bytes.
 */
namespace terminalCommunication.proxSafeFunctions
{
    public interface IUserPropertyList
    {
        UserProperty readUserProperty(int elementUserID, byte objectCounter, string busAddress);
        UserProperty[] readUserPropertyRecordList(int elementUserID, string busAddress);
        byte[] writeUserProperyRecord(UserProperty userRec, string busAddress);
        byte[] deleteUserProperyRecord(int userIndex, string busAddress);
    }
}
