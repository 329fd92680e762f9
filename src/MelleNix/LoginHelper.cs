using MelleNix;
using MelleNix.pipeclient;

namespace NorenPlugin
{
    public static class LoginHelperProvider
    {
        private static readonly LoginHelper defaultLoginHelper = new LoginHelper();

        public static LoginHelper getDefaultLoginHelper()
        {
            return defaultLoginHelper;
        }
    }

    public class LoginHelper
    {
        /// <summary>The name of the Noren Blink terminal's pipe.</summary>
        public const string PipeName = "NorenBlinkXLLink";

        /// <summary>Connects the add-in to the terminal's pipe.</summary>
        public void EvleriaLogin()
        {
            Connect._client = new PipeClient(PipeName);
            Connect._client.Start();
        }
    }
}
