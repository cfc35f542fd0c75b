/*
 * Contract for the app's version and build strings and for checking for updates.
 */
namespace DipendenteAppCross.Core.Interface
{
    public interface IAppVersion
    {
        string GetVersion();
        string GetBuild();
        void ControllaAggiornamenti();
    }
}
