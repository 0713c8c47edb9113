/*
 * Stand-in for the CMS framework: stores which child content types each content type allows.
 */
namespace EPiServer.DataAbstraction;

public interface IAvailableSettingsRepository
{
    void RegisterSetting(ContentType contentType, AvailableSetting setting);
}
