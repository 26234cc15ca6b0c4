/*
 * Contract that fills a dictionary and looks up a nullable ID by text plus extra parameters.
 */
namespace DordaTec.Common
{
    public interface IDictionarySourceData
    {
        void FillDictionary();

        int? GetID(string text, params object[] prms);
    }
}
