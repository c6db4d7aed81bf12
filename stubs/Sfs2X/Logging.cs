// Stands in for the SmartFoxServer 2X client API: log levels (Sfs2X.Logging).
namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        DEBUG = 100,
        INFO = 200,
        WARN = 300
    }
}
