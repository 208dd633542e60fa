namespace CALLANIX
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Stubs;

    static class Program
    {
        /// <summary>
        /// args[0] is the trader ID to log in as; args[1] the case file that the game-server
        /// stand-in loads (the sample case by default).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string traderId = args.Length > 0 ? args[0] : "";
            string caseFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCase", "case.json");
            GameServer server = new GameServer(caseFile);

            Client client = new Client(traderId, server.Connect);
            ThreadHelper.MainThread = client;
            Application.Run(client);
        }
    }
}
