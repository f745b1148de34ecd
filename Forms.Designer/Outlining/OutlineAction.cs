namespace Calrerix.Studio.Outlining
{
    /// <summary>
    /// Kind of change an outline source reports (see <see cref="OutlineActionInfo"/>).
    /// </summary>
    public enum OutlineAction
    {
        /// <summary>An element was added.</summary>
        Add,
        /// <summary>An element was removed.</summary>
        Remove,
        /// <summary>An element was moved.</summary>
        Move,
        /// <summary>A root branch (page) was renamed.</summary>
        Rename,
        /// <summary>The whole tree is to be rebuilt.</summary>
        Reset
    }
}
