/*
 * At startup the window fills textBox1 with one line per TCP connection, giving addresses, ports,
 * process and state. The button reads ten words from device D0 through GXSim, shows them joined by
 * "/", and then writes 960 sequential values starting at D0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TCPAsm;

using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Dynamic;
using System.Collections.Concurrent;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using SimpleGXSim;
using System.Text.Json.Nodes;

namespace WpfApp1
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it assigns textBox1, which exists only once
            // the XAML has loaded.
            netstat();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            testGX();
        }
        private void testGX()
        {
            GXSim gx = new GXSim();
            gx.CPU = 4;
            // Reads 10 consecutive words beginning at D0 into res.dat.
            ReturnUS res = gx.ReadDeviceBlock2("D0", 10);

            MessageBox.Show(gx.UShortDis(res.dat, "/"));

            ushort[] dat = new ushort[960];     
            // Fills dat with i + 1, so dat[0] is 1 and dat[959] is 960.
            for (int i = 0; i < 960; i++)
            {
                dat[i] =(ushort) (i + 1);
            }
            gx.WriteDeviceBlock2("D0", 960, dat);
        }
        private void netstat()
        {
            statNET stat;
            statTCPROW_NET[] stattcp;

            string iret = "";

            stat = new statNET();

            stattcp = stat.getstat_tcp();

            // The row count comes from the size field of the first element.
            for (int i = 0; i < stattcp[0].size; i++)
                iret += stattcp[i].LocalAddr + " " +
                        stattcp[i].LocalPort.ToString() + " " +
                        stattcp[i].RemoteAddr + " " +
                        stattcp[i].RemotePort.ToString() + " " +
                        stattcp[i].PID.ToString() + " " +
                        stattcp[i].ProcessName + " " +
                        stattcp[i].Statestr + "\r\n";
            // Disposed only after every row has been copied into the string.
            stat.Dispose();
            this.textBox1.Text = iret;

        }
       

    }

}
