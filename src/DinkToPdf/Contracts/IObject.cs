/*
 * Object contract: carries settings through ISettings and returns its content as raw bytes.
 */
#pragma warning disable CS1591
namespace DordaTec.Common.DinkToPdf.Contracts
{
    public interface IObject : ISettings
    {
        byte[] GetContent();
    }
}
