/*
 * Contract for reading, writing and deleting cached values typed as object.
 */
namespace DipendenteAppCross.Core.Interface
{
    public interface IDataStorage
    {
        object GetJsonCache();
        void SetJsonCache(object ci);
        void DeleteValueCache(string key);
    }
}
