/*
 * Holds one static, writable connection flag shared across the process.
 */
namespace RENVILIN.eProgram.mqtt
{
    public static class ServerManager
    {
        public static bool IsConnected;
    }
}
