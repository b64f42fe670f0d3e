/*
 * Declares reading time restrictions, all as an array or one by element ID, and writing one record
 * or an untyped ArrayList of them.
 */
using System.Collections;
using deBusCommunication;
using terminalCommunication;

namespace terminalCommunication.proxSafeFunctions
{
    public interface ITimeRestrictionList
    {
        TimeRestrictionRecord[] readTimeRestrictionRecordList(string busAddress);
        TimeRestrictionRecord readTimeRestrictionRecord(int elementID, string busAddress);
        bool writeTimeRestrictionRecord(TimeRestrictionRecord timeRec, string busAddress);
        bool writeTimeRestrictionRecordList(ArrayList timeRestrictionList, string busAddress);
    }
}
