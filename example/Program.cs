// Example host program: finds the Digi Connect adapter by its MAC, opens a terminal port to the IP
// found and uses the terminal behind it. README.md says how to run it against the stand-ins.
using System;
using System.Net;
using deBusCommunication;
using TCPIPadapter;
using terminalCommunication;

namespace example
{
    class Program
    {
        const string Terminal = "21";

        static int Main(string[] args)
        {
            string mac = args.Length > 0 ? args[0] : "00:40:9d:21:00:01";
            DigiConnect.DiscoveryAddress = IPAddress.Loopback;
            IPAddress ip = new DigiConnect().getIpAddress(mac);
            // A null address means no adapter answered with that MAC, and the program exits with
            // code 1 before opening any port.
            if (ip == null)
            {
                Console.WriteLine("no adapter with MAC " + mac);
                return 1;
            }
            Console.WriteLine("adapter " + mac + " at " + ip);

            proxSafePort port = new proxSafePort(ip.ToString(), proxSafePort.ConnType.TCPIP);
            IVersionReply version;
            // version is read only after testConnection returned true; a terminal that does not
            // answer ends the program with code 1.
            if (!port.testConnection(Terminal, out version))
            {
                Console.WriteLine("terminal " + Terminal + " does not answer");
                return 1;
            }
            Console.WriteLine("version: serial " + version.SerialNumber.ToString("X8") + ", type " + version.DeviceType
                + ", firmware " + version.SoftwareVersion + ", hardware " + version.HardwareVersion + ", language " + version.LanguageInformation);

            port.TerminalConfigurations().setTerminalTime(DateTime.Now, Terminal);
            Console.WriteLine("clock: " + port.TerminalConfigurations().getTerminalTime(Terminal));

            UserRecord user = new UserRecord { elementID = 1, maxElementID = 1, userTerminalDisplayName = "Example", firstIdentificationMethod = 1, firstIdenificationLength = 26, firstIdentificationData = "4711" };
            port.UserRecord().writeUserRecord(user, Terminal);
            Console.WriteLine("user: " + port.UserRecord().readUserRecord(1, Terminal).toString());

            KeyTagRecord key = new KeyTagRecord { elementID = 1, maxElementID = 1, keyTagTerminalDisplayName = "VanKey", cabinetID = 1, position = 5, keyTagElectronicNumber = "0aff0010" };
            port.KeyRecords().writeKeyTagRecord(key, Terminal);
            // releaseKey gives an empty string on success and an error text otherwise; the user's
            // elementID is passed so that the release event names that user.
            string released = port.CabinetCommunications().releaseKey(Terminal, "01", 0x00, key.position, 0, user.elementID);
            Console.WriteLine("release: " + (released == "" ? "key " + key.keyTagTerminalDisplayName + " released from slot " + key.position + " of cabinet 01" : "failed, " + released));

            // This poll reports the release above: the user comes back as par0 and the slot as
            // par1.
            TerminalEvent received = port.Poll().poll(Terminal);
            Console.WriteLine("event: " + received.eventType + ", user " + received.par0 + ", slot " + received.par1 + ", at " + received.eventDateTime);
            port.closePort();
            return 0;
        }
    }
}
