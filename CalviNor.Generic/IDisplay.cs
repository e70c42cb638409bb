namespace CalviNor.Generic
{
    /// <summary>
    /// An object with a text to show in GUI lists.
    /// </summary>
    public interface IDisplay
    {
        string Text { get; }
    }
}
