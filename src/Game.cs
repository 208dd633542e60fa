namespace CALLANIX
{
    using System;

    /// <summary>
    /// The case as this client sees it, and the events that tell of its changes.
    /// </summary>
    static class Game
    {
        public static GameState State;

        public static event Action Reset = delegate { };
        public static event Action VariablesUpdated = delegate { };
        public static event Action<string> AdHocCaseFileAdded = delegate { };
        /// <summary>
        /// Raised for assessors when the traders' figures are pushed.
        /// </summary>
        public static event Action AssessorUpdated = delegate { };

        public static void RaiseReset()
        {
            Reset();
        }

        public static void RaiseAssessorUpdated()
        {
            AssessorUpdated();
        }

        public static void RaiseAdHocCaseFileAdded(string name)
        {
            AdHocCaseFileAdded(name);
        }
    }
}
