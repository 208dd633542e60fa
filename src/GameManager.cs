namespace CALLANIX
{
    using System;

    static class GameManager
    {
        /// <summary>
        /// Raised when the case's period, tick or status changes.
        /// </summary>
        public static event Action StatusUpdated = delegate { };

        public static void RaiseStatusUpdated()
        {
            StatusUpdated();
        }
    }
}
