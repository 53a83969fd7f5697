/*
 * Hosts the clipboard monitor in a console program. It takes the data server URL and the download
 * folder from the arguments and starts the monitor. It then checks the shared insert data every
 * half second on the message loop and prints it once it is marked READY.
 */
using System;
using System.IO;
using System.Windows.Forms;
using drariZa;
using static drariZa.Data;

namespace Example
{
    // Does the host's part: starts the monitor, keeps a message loop and prints the insert data.
    // Usage: Example.exe <data server URL> <folder for downloaded families>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Var.DataServerUrl = args[0];
            Data.Path.TempFolder = args[1];
            Directory.CreateDirectory(Data.Path.TempFolder);

            Functions.StartMonitor();

            // A Windows Forms timer raises Tick through this thread's message loop, so it fires
            // only once Application.Run below is pumping.
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                if (Var.InsertData == null || Var.InsertData[0] != "READY")
                    return;
                Console.WriteLine("Insert: family {0}, type {1}, mode {2}", Var.InsertData[1], Var.InsertData[2], Var.InsertData[3]);
                for (int i = 0; i < Var.InsParamsNames.Count; i++)
                    Console.WriteLine("  instance {0} = {1} ({2}, {3})", Var.InsParamsNames[i], Var.InsParamsValues[i], Var.InsParamsTypes[i], Var.InsParamsUnits[i]);
                for (int i = 0; i < Var.TypParamsNames.Count; i++)
                    Console.WriteLine("  type {0} = {1} ({2}, {3})", Var.TypParamsNames[i], Var.TypParamsValues[i], Var.TypParamsTypes[i], Var.TypParamsUnits[i]);
                // Clearing the data keeps the next tick from printing the same insert again.
                Var.InsertData = null;
            };
            timer.Start();

            Console.WriteLine("Watching the clipboard; copy #$BELVITEC_id$<token># to insert.");
            Application.Run();
        }
    }
}
