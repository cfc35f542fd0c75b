/*
 * Contract exposing the app's version code and version name as strings.
 */
namespace DipendenteAppCross.Core.Interface
{
    public interface IInformationApp
    {
        string GetVersionCode();
        string GetVersionApp();
    }
}
