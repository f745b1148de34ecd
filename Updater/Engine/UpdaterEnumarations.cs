namespace Updater.Engine
{
    /// <summary>
    /// Level of log message
    /// </summary>
    public enum MessageLevel
    {
        /// <summary>
        /// Just info
        /// </summary>
       Info,
        /// <summary>
        /// Warning message
        /// </summary>
        Warning,
        /// <summary>
        /// Debug message
        /// </summary>
        Debug,
        /// <summary>
        /// Error message
        /// </summary>
        Error
    }

    public enum UpdaterMode
    {

        GUI,
        Console,
        None
    }
    /// <summary>
    /// Installaton status
    /// </summary>
    public enum InstallingState
    {
        Error, Complete, InProcess, None, Skipped
    }
}
