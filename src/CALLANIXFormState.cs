namespace CALLANIX
{
    /// <summary>
    /// What a window is opened with.
    /// </summary>
    public class CALLANIXFormState
    {
        public WindowType WindowType;

        public CALLANIXFormState(WindowType windowType)
        {
            WindowType = windowType;
        }
    }
}
