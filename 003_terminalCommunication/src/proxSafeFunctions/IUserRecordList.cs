/*
 * Declares reading user records, one by element ID or all as an array, and writing one record or
 * an untyped ArrayList of them.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface IUserRecordList
    {
        UserRecord readUserRecord(int elementID, string busAddress);
        UserRecord[] readUserRecordList(string busAddress);
        bool writeUserRecord(UserRecord user, string busAddress);
        bool writeUserRecordList(ArrayList userRecordList, string busAddress);
    }
}
