namespace DordaTec.Common.DinkToPdf.Contracts
{
    /// <summary>
    /// Marks a group of converter options.
    /// </summary>
    public interface ISettings
    {
    }
}
