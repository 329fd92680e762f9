namespace MelleNix.pipeclient
{
    public static class Logger
    {
        public static void Error(object message)
        {

        }

        public static void Debug(object message)
        {

        }

        public static void Info(object message)
        {

        }
    }
}
