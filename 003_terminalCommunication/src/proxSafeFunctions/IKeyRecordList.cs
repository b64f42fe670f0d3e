/*
 * Declares reading key-tag records, one by element ID or all at once, and writing one record or an
 * untyped ArrayList of them.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface IKeyRecordList
    {
        KeyTagRecord readKeyTagRecord(int elementID, string busAddress);
        KeyTagRecord[] readKeyTagRecordList(string busAddress);
        bool writeKeyTagRecord(KeyTagRecord keyTagRecord, string busAddress);
        bool writeKeyTagRecordList(ArrayList list, string busAddress);
    }
}
