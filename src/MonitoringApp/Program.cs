/*
 * Initialises GTK, opens the main window, which starts monitoring, then runs the event loop.
 */
using Gtk;

namespace MonitoringApp
{
    class MainClass
    {
        public static void Main(string[] args)
        {
            Application.Init();
            MainWindow win = new MainWindow();
            win.Show();
            Application.Run();
        }
    }
}
