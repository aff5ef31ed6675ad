/*
 * Hooks a pooled object receives when the pool activates or deactivates it.
 */
namespace DORDANOR.Utilities.ObjectPooling
{
    public interface IObjectPoolObject
    {
        void OnActivateFromPool();

        void OnDeactivateFromPool();
    }
}
