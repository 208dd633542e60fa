// Stand-in for the case's game server, which cannot be had here. It runs in the client's
// process: it loads a JSON case file, runs the case's tick clock and pushes updates to each
// connected client through the callback contract. A refused request throws FaultException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CALLANIX;
using CALLANIX.Common;
using Newtonsoft.Json;

namespace Stubs
{
    public class GameServer
    {
        public readonly CaseDefinition Case;
        readonly string CaseFolder;
        readonly List<GameServerSession> Sessions = new List<GameServerSession>();
        readonly object SyncRoot = new object();
        Timer Clock;

        public int Period = 1;
        public int Tick;
        public GameStatus Status = GameStatus.None;

        public GameServer(string caseFile)
        {
            Case = JsonConvert.DeserializeObject<CaseDefinition>(File.ReadAllText(caseFile));
            CaseFolder = Path.GetDirectoryName(Path.GetFullPath(caseFile));
        }

        /// <summary>
        /// Opens a channel for one client; its pushes go to callback.
        /// </summary>
        public IClientService Connect(IClientServiceCallback callback)
        {
            return new GameServerSession(this, callback);
        }

        /// <summary>
        /// The case starts with the first login.
        /// </summary>
        internal LoginMessage Login(GameServerSession session, string traderId)
        {
            lock (SyncRoot)
            {
                TraderMessage trader = Case.Traders.FirstOrDefault(t => t.TraderID == traderId);
                if (trader == null)
                    throw new FaultException($"Unknown trader ID {traderId}.");

                session.Trader = trader;
                Sessions.Add(session);
                if (Status == GameStatus.None)
                {
                    Status = GameStatus.RUN;
                    Clock = new Timer(state => NextTick(), null, Case.TickLength, Case.TickLength);
                }

                return new LoginMessage
                {
                    General = new GeneralMessage { SimulationName = Case.Name, TicksPerPeriod = Case.TicksPerPeriod, Periods = Case.Periods },
                    Current = CurrentMessage(),
                    Trader = trader,
                    CaseFiles = Case.CaseFiles,
                    CustomCaseFiles = Case.CustomCaseFiles.Select(f => f.Name).ToList(),
                    AdHocCaseFiles = ReleasedAdHocCaseFiles().Select(f => f.Name).ToList(),
                    HelpFiles = Case.HelpFiles
                };
            }
        }

        CurrentMessage CurrentMessage()
        {
            return new CurrentMessage { Period = Period, Tick = Tick, Status = Status };
        }

        IEnumerable<CaseFileDefinition> ReleasedAdHocCaseFiles()
        {
            return Case.AdHocCaseFiles
                .Where(f => f.Period < Period || (f.Period == Period && f.Tick <= Tick))
                .OrderBy(f => f.Period).ThenBy(f => f.Tick);
        }

        void NextTick()
        {
            lock (SyncRoot)
            {
                if (Status != GameStatus.RUN)
                    return;

                if (Tick < Case.TicksPerPeriod)
                {
                    Tick++;
                }
                else if (Period < Case.Periods)
                {
                    Period++;
                    Tick = 1;
                }
                else
                {
                    Status = GameStatus.STOPPED;
                    Clock.Dispose();
                }

                CurrentMessage current = CurrentMessage();
                foreach (GameServerSession session in Sessions)
                {
                    session.Callback.UpdateStatus(current);
                }

                if (Status == GameStatus.RUN)
                {
                    foreach (CaseFileDefinition file in Case.AdHocCaseFiles.Where(f => f.Period == Period && f.Tick == Tick))
                    {
                        foreach (GameServerSession session in Sessions)
                        {
                            session.Callback.AddAdHocCaseFile(file.Name);
                        }
                    }
                }
            }
        }

        internal byte[] GetCustomCaseFile(int index)
        {
            return ReadCaseFile(Case.CustomCaseFiles, index);
        }

        internal byte[] GetAdHocCaseFile(int index)
        {
            lock (SyncRoot)
            {
                return ReadCaseFile(ReleasedAdHocCaseFiles().ToList(), index);
            }
        }

        byte[] ReadCaseFile(List<CaseFileDefinition> files, int index)
        {
            if (index < 0 || index >= files.Count)
                throw new FaultException($"Invalid case file index {index}.");

            try
            {
                return File.ReadAllBytes(Path.Combine(CaseFolder, files[index].File));
            }
            catch (IOException e)
            {
                throw new FaultException($"Case file {files[index].Name} cannot be read: {e.Message}");
            }
        }
    }
}
