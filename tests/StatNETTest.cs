/*
 * Runs read_tcp on a hand-built two-row table in a pinned int array, with no native call. It
 * checks the decoded addresses, the swapped ports, that states 2 and 5 read as LISTEN and
 * ESTABLISHED, and the process names.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TCPAsm;
using Xunit;

public class StatNETTest
{
    [Fact]
    public void ReadsEachRowOfTheTable()
    {
        // The second row's PID is int.MaxValue, which matches no process, so its name is empty.
        int[] table = { 2,
            2, 0x0100007F, 0x901F, 0, 0, Environment.ProcessId,
            5, 0x0100007F, 0x3930, 0x010200C0, 0xBB01, int.MaxValue };
        GCHandle pin = GCHandle.Alloc(table, GCHandleType.Pinned);
        statTCPROW_NET[] rows = statNET.read_tcp(pin.AddrOfPinnedObject());
        pin.Free();

        string line(statTCPROW_NET r) => r.size + " " + r.LocalAddr + ":" + r.LocalPort + " " +
            r.RemoteAddr + ":" + r.RemotePort + " " + r.Statestr + " " + r.ProcessName;
        Assert.Equal("2 127.0.0.1:8080 0.0.0.0:0 LISTEN " + Process.GetCurrentProcess().ProcessName, line(rows[0]));
        Assert.Equal("2 127.0.0.1:12345 192.0.2.1:443 ESTABLISHED ", line(rows[1]));
    }
}
