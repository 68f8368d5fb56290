/*
 * Holds paired sample arrays for analog output channels and digital output ports, each with
 * numPoints columns.
 */
namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
    class CompoBuffer
    {
        public CompoBuffer(int aoChanCount, int doPortCount, int numPoints)
        {
            AoData = new double[aoChanCount, numPoints];
            DoData = new double[doPortCount, numPoints];
        }

        public double[,] AoData { get; private set; }
        
        public double[,] DoData { get; private set; }
    }
}
