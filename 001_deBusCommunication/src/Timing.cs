/*
 * Read-only holder for the three values decoded by DeBusFunction.getTiming, set once in the
 * constructor.
 */
namespace deBusCommunication
{
    class Timing : ITiming
    {
        //maximum polling rate div 8
        private int maxPoll;
        public int MaxPoll
        {
            get { return maxPoll; }
        }
        //minimum break
        private int minBRK;
        public int MinBRK
        {
            get { return minBRK; }
        }
        //maximum dc/dc startup delay
        private int maxDLY;
        public int MaxDLY
        {
            get { return maxDLY; }
        }

        public Timing(int maxPoll, int minBRK, int maxDLY)
        {
            this.maxPoll = maxPoll;
            this.minBRK = minBRK;
            this.maxDLY = maxDLY;
        }
    }
}
