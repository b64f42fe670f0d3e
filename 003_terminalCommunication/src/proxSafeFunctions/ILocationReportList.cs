/*
 * Declares reading one location report by index, or all reports as an untyped ArrayList.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface ILocationReportList
    {
        LocationReport readLocationReport(int index, string terminalBusAddress);
        ArrayList readLocationReportList(string terminalBusAddress);
    }
}
