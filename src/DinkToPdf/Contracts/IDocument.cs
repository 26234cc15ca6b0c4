/*
 * Document contract: carries settings through ISettings and yields the objects it contains.
 */
using System.Collections.Generic;
#pragma warning disable CS1591
namespace DordaTec.Common.DinkToPdf.Contracts
{
    public interface IDocument : ISettings
    {
        IEnumerable<IObject> GetObjects();
    }
}
