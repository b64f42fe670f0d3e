/*
 * Fixed set of serial speeds. The private constructor means only the five static instances exist,
 * and the implicit conversion lets each one be passed wherever an int baud rate is expected, as
 * SerialPort's constructor does.
 */
namespace deBusCommunication
{
    /// <summary>
    /// baudrate of serial communication
    /// </summary>
    public sealed class BaudRate
    {
        public static BaudRate b_009600 = new BaudRate(9600);
        public static BaudRate b_019200 = new BaudRate(19200);
        public static BaudRate b_038400 = new BaudRate(38400);
        public static BaudRate b_057600 = new BaudRate(57600);
        public static BaudRate b_115200 = new BaudRate(115200);

        private int baudRateVal = 38400;

        private BaudRate(int rate)
        {
            baudRateVal = rate;
        }

        public int getVal()
        {
            return baudRateVal;
        }

        public static implicit operator int(BaudRate operand)
        {
            return operand.getVal();
        }
    }
}
