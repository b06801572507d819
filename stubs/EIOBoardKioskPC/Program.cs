// Stand-in for the main kiosk program EIOBoardKioskPC.exe, which the tray starts, closes and kills
// by name (it is not part of this repository): a plain window that stays until it is closed.
using System;
using System.Windows.Forms;

namespace EIOBoardKioskPC
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form { Text = "EIOBoard Kiosk (stand-in)" });
        }
    }
}
