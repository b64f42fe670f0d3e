/*
 * Declares the file-type, modify-data and logging-code enums used by the device functions, and a
 * port interface that extends IComPortdeBus and hands out one accessor per function group: files,
 * configuration, record lists, polling and cabinets. It also offers connection tests and a
 * Language setting. Callers take a group object from the port, then pass a bus address to each
 * call on it.
 */
using deBusCommunication;
using terminalCommunication.proxSafeFunctions;

namespace terminalCommunication
{
    public enum FileType
    {	
        TerminalRecordList=1, 
        TimeProfileList=2, 
        TimeRestrictionList=3, 
        KeyRecordList=5, 
        KeyGroupList=6,
        UserRecordList=8, 
        UserPropertiesList=11,
        LocationReportList=16,
        FileClosed=0
    };

    public enum ModifyDataType
    {
        Unused=0,
        ActNumKeyTags=1,
        /// <summary>
        /// Mileage shares the value 1 with ActNumKeyTags, so the two compare equal and cannot both
        /// be case labels in one switch.
        /// </summary>
        Mileage=1,      //the same as the ActNumKeyTags
        Fault=2     
    };

    public enum LoggingCodeDefinitionType {Unused=0, FaultCodes=1, IssueCodes =2 };
   
    
	public interface IProxSafePort: IComPortdeBus
    {
        IFileOperations FileOperation();
        ITerminalConfigurations TerminalConfigurations();
        ITerminalRecordList TerminalRecords();
        IKeyRecordList KeyRecords();
        IKeyGroupList KeyTagGroups();
        ITimeProfileList TimeProfile();
        IUserRecordList UserRecord();
        IUserPropertyList UserProperty();
        IPolling Poll();
        ILocationReportList LocationReportList();
        /// <summary>
        /// This overload also returns the version reply through ver.
        /// </summary>
        bool testConnection(string busAddress, out IVersionReply ver);
        bool testConnection(string busAddress);

        ITimeRestrictionList TimeRestriction();
        ICabinetCommunication CabinetCommunications();
        string Language { get;set; }
    }
}
