/*
 * Implements IAppLogger with an empty Log body, so messages produce no output.
 */
namespace NorsaVio.Base
{
    public class AppLogger : IAppLogger
    {
        public void Log(string message)
        {
        }
    }
}
