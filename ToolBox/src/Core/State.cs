namespace ToolBox.Core
{
    /// <summary>
    /// Loading state of the tool list; a new view model starts at Loading.
    /// </summary>
    public enum State
    {
        Loading,
        LoadComplete,
        LoadFailed
    }
}
