/*
 * Declares reading one key-tag group by element ID or all groups, and writing one group or an
 * untyped ArrayList of groups.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface IKeyGroupList
    {
        KeyTagGroup readKeyTagGroup(int elementID, string busAddress);
        KeyTagGroup[] readKeyTagGroupList(string busAddress);
        bool writeKeyTagGroup(KeyTagGroup keyTagRecord, string busAddress);
        bool writeKeyTagGroupList(ArrayList list, string busAddress);
    }
}
