/*
 * Checks whether a program update is available and installs it.
 */
namespace Datasuite.Update
{
    public interface IUpdater
    {
        bool IsUpdateAvailable();
        void InstallUpdate();
    }
}
