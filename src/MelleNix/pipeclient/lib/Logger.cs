/*
 * Log and Error both pass message.ToString() to LogHelper, so a null message throws; Debug and
 * Info discard their input.
 */
namespace MelleNix.pipeclient
{
    public static class Logger
    {
        public static void Log(object message)
        {
            LogHelper.AddMessageToLog(message.ToString());
        }

        public static void Error(object message)
        {
            LogHelper.AddMessageToLog(message.ToString());
        }

        public static void Debug(object message)
        {

        }

        public static void Info(object message)
        {

        }
    }
}
