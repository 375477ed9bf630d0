// Stand-in for the SimpleGXSim library and the GX Simulator2 PLC simulator it talks to;
// neither can be had here. One simulated PLC's D registers (D0..D12287) are held in memory.
using System;

namespace SimpleGXSim
{
    public class ReturnUS
    {
        public ushort[] dat;
    }

    public class GXSim
    {
        static readonly ushort[] D = new ushort[12288];

        public int CPU;

        public ReturnUS ReadDeviceBlock2(string device, int size)
        {
            ReturnUS res = new ReturnUS();
            res.dat = new ushort[size];
            Array.Copy(D, Start(device), res.dat, 0, size);
            return res;
        }

        public void WriteDeviceBlock2(string device, int size, ushort[] dat)
        {
            Array.Copy(dat, 0, D, Start(device), size);
        }

        public string UShortDis(ushort[] dat, string separator)
        {
            return string.Join(separator, dat);
        }

        static int Start(string device)
        {
            int start;
            if (!device.StartsWith("D") || !int.TryParse(device.Substring(1), out start))
                throw new ArgumentException("not a D register: " + device);
            return start;
        }
    }
}
