/*
 * Lists the machine's IPv4 TCP connections with their owning process. getstat_tcp has iphlpapi
 * fill an unmanaged buffer kept in buf, then read_tcp turns each fixed-size row into a
 * statTCPROW_NET and finds each PID's name in a snapshot of running processes. The buffer lives
 * until Dispose, which also runs before each reallocation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;

namespace TCPAsm
{
    public class statTCPROW_NET
    {
        /// <summary>
        /// Row count of the whole table, copied into every row.
        /// </summary>
        public int size;
        public string LocalAddr;
        public int LocalPort;
        public string RemoteAddr;
        public int RemotePort;
        public int PID;
        public string ProcessName;
        public string Statestr;
    }

    public class statNET : IDisposable
    {
        /// <summary>
        /// Indexed by the native state value, 1 to 12; slot 0 is a blank.
        /// </summary>
        static readonly string[] states = { "", "CLOSED", "LISTEN", "SYN_SENT", "SYN_RCVD", "ESTABLISHED",
            "FIN_WAIT1", "FIN_WAIT2", "CLOSE_WAIT", "CLOSING", "LAST_ACK", "TIME_WAIT", "DELETE_TCB" };

        IntPtr buf = IntPtr.Zero;

        [DllImport("iphlpapi.dll")]
        static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int TableClass, uint Reserved);

        public statTCPROW_NET[] getstat_tcp()
        {
            int len = 0;
            uint ret;
            // len starts at 0, so the first call returns 122 (insufficient buffer) and sets len to
            // the size needed. The loop frees and reallocates until the table fits, which also
            // covers rows added between calls. 2 selects IPv4, and table class 5 gives rows that
            // carry the PID.
            while ((ret = GetExtendedTcpTable(buf, ref len, false, 2, 5, 0)) == 122)
            {
                Dispose();
                buf = Marshal.AllocHGlobal(len);
            }
            if (ret != 0)
                throw new Win32Exception((int)ret);
            return read_tcp(buf);
        }

        // A DWORD row count, then per row six DWORDs: state, local addr, local port, remote addr, remote port, PID.
        internal static statTCPROW_NET[] read_tcp(IntPtr table)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            foreach (Process p in Process.GetProcesses())
                names[p.Id] = p.ProcessName;
            int n = Marshal.ReadInt32(table);
            statTCPROW_NET[] rows = new statTCPROW_NET[n];
            for (int i = 0; i < n; i++)
            {
                // Rows are 24 bytes and follow the 4-byte count, so row 1 starts at offset 28.
                IntPtr row = table + 4 + i * 24;
                statTCPROW_NET r = new statTCPROW_NET();
                r.size = n;
                r.Statestr = states[Marshal.ReadInt32(row)];
                // The address is stored in network byte order, so 0x0100007F reads as 127.0.0.1.
                r.LocalAddr = new IPAddress((uint)Marshal.ReadInt32(row, 4)).ToString();
                r.LocalPort = port(Marshal.ReadInt32(row, 8));
                r.RemoteAddr = new IPAddress((uint)Marshal.ReadInt32(row, 12)).ToString();
                r.RemotePort = port(Marshal.ReadInt32(row, 16));
                r.PID = Marshal.ReadInt32(row, 20);
                string name;
                // A PID with no process in the snapshot gets an empty name.
                r.ProcessName = names.TryGetValue(r.PID, out name) ? name : "";
                rows[i] = r;
            }
            return rows;
        }

        /// <summary>
        /// Swaps the two low bytes of a network-order port; for example, 0x901F becomes 0x1F90 =
        /// 8080. Higher bits are dropped.
        /// </summary>
        static int port(int v)
        {
            return ((v & 0xFF) << 8) | ((v >> 8) & 0xFF);
        }

        public void Dispose()
        {
            // Zeroing buf keeps a later call from freeing the same block twice.
            Marshal.FreeHGlobal(buf);
            buf = IntPtr.Zero;
        }
    }
}
