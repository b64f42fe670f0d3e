/*
 * Declares reading time profiles, singly by element ID or all as an array, and writing one record
 * or an untyped ArrayList of them.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface ITimeProfileList
    {
        TimeProfileRecord readTimeProfileRecord(int elementID, string busAddress);
        TimeProfileRecord[] readTimeProfileRecordList(string busAddress);
        bool writeTimeProfileRecord(TimeProfileRecord timeRec, string busAddress);
        bool writeTimeProfileRecordList(ArrayList list, string busAddress);
    }
}
