/*
 * Logging contract with a single method that takes a plain message string.
 */
namespace NorsaVio.Base
{
    public interface IAppLogger
    {
        void Log(string message);
    }
}
