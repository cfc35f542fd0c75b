/*
 * Contract that returns a string identifier for the current device.
 */
namespace DipendenteAppCross.Core.Interface
{
    public interface IDeviceInterface
    {
        string GetIdentifier();
    }
}
