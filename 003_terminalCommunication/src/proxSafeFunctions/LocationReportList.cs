/*
 * Reads location report records from a terminal through the proxSafePort. readLocationReport
 * builds a read request for one index and lets the port add the bus header and open the location
 * report file. It then decodes fixed byte offsets of the reply into a LocationReport, filling the
 * optional trailing fields only when the reply is long enough. readLocationReportList reads index
 * 1 first and uses the maximum index it reports to fetch the rest.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public class LocationReportList : ILocationReportList
    {
        private proxSafePort proxPort;

        public LocationReportList(proxSafePort proxPort)
        {
            this.proxPort = proxPort;
        }

        public LocationReport readLocationReport(int index, String terminalBusAddress)
        {
            try
            {
                ArrayList command = new ArrayList();
                command.Add((byte)0x10);
                command.Add((byte)FileOperation.Read);
                command.Add((byte)FileType.LocationReportList);
                // The index goes out as two bytes, low byte first: 300 (0x012C) is sent as 0x2C,
                // 0x01.
                command.Add((byte)index);
                command.Add((byte)(index >> 8));
                byte[] resp = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress, FileType.LocationReportList);

                LocationReport locationReport = new LocationReport();
                // Reply fields from byte 6 on are 16-bit values, low byte first. The exception is
                // the eight location IDs, which take 4 bytes each, most significant first, and
                // fill bytes 10 to 41.
                locationReport.locIndex = (resp[7] << 8) | resp[6];
                locationReport.locMax = (resp[9] << 8) | resp[8];
                locationReport.locIDS = new uint[8];
                for (int i = 0; i < 8; i++)
                {
                    locationReport.locIDS[i] = ((uint)resp[10 + (4 * i)] << 24) | ((uint)resp[11 + (4 * i)] << 16) | ((uint)resp[12 + (4 * i)] << 8) | ((uint)resp[13 + (4 * i)]);
                }
                locationReport.locBitPattern = resp[42];

                if (resp.Length > 43)
                {
                    locationReport.GID_DIDAddress = resp[43];
                    // Versions are read as high byte, dot, low byte in hex, with the low part
                    // padded to two digits: 0x01 and 0x05 give "1.05". DeviceID joins its two
                    // bytes the same way but without a dot.
                    locationReport.fimwareVersion = Convert.ToString(resp[45], 16) + "." + Convert.ToString(resp[44], 16).PadLeft(2, '0');
                    locationReport.hardwareVersion = Convert.ToString(resp[47], 16) + "." + Convert.ToString(resp[46], 16).PadLeft(2, '0');
                    locationReport.DeviceID = Convert.ToString(resp[49], 16) + (Convert.ToString(resp[48], 16)).PadLeft(2, '0');
                    if (resp.Length > 50)
                    {
                        locationReport.deviceSNR = Convert.ToString(resp[53], 16) + (Convert.ToString(resp[52], 16)).PadLeft(2, '0') + (Convert.ToString(resp[51], 16)).PadLeft(2, '0') + (Convert.ToString(resp[50], 16)).PadLeft(2, '0');
                        if (resp.Length > 54)
                            locationReport.locRoute = resp[54];
                    }
                    else
                    {
                        locationReport.deviceSNR = "";
                    }
                }
                else
                {
                    // A reply of 43 bytes or fewer marks the extra fields as absent, with DeviceID
                    // set to "-1"; deviceSNR is not assigned on this path.
                    locationReport.GID_DIDAddress = 0x00;
                    locationReport.fimwareVersion = "";
                    locationReport.hardwareVersion = "";
                    locationReport.DeviceID = "-1";
                }

                return locationReport;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(e.Message);
            }
        }

        public ArrayList readLocationReportList(String terminalBusAddress)
        {
            try
            {
                ArrayList lrList = new ArrayList();

                LocationReport lr = readLocationReport(1, terminalBusAddress);
                int maxIndex = lr.locMax;
                lrList.Add(lr);
                // Indices are 1-based. When the first record reports a maximum of 1 or less, the
                // list holds only that record.
                for (int i = 2; i <= maxIndex; i++)
                {
                    lr = readLocationReport(i, terminalBusAddress);
                    lrList.Add(lr);
                }
                return lrList;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
