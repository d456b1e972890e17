/*
 * Gives the settings; SettingsService rereads its JSON file on each Load.
 */
namespace JallaBex.Device.Manager
{
    public interface ISettingsService
    {
        Settings Load();
    }
}
