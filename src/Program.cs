namespace CALLANIX
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// args[0] is the trader ID to log in as.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Client client = new Client();
            ThreadHelper.MainThread = client;
            Application.Run(client);
        }
    }
}
