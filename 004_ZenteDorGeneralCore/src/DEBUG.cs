/*
 * Process-wide demo and logging switches, both off until set. Logger checks isLogging before each
 * write, so nothing is logged until setLoggin(true) is called.
 */
namespace ZenteDor.General.Core
{
    public static class DEBUG
    {
        private static bool modeDemo = false;
        private static bool modeLog = false;

        public static bool isDemo()
        {
            return modeDemo;
        }
        public static void setDemo(bool mDemo)
        {
            modeDemo = mDemo;
        }
        public static bool isLogging()
        {
            return modeLog;
        }
        public static void setLoggin(bool mLogging)
        {
            modeLog = mLogging;
        }
    }
}
