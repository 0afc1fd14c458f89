/*
 * Declares lookup of a service instance by its type parameter.
 */
namespace TSAgentModel.util
{
    public interface ITSAgentServiceLocator
    {
        T GetService<T>();
    }
}
