// Stand-in for Game Center (UnityEngine.Social): the platform is there, but no user signs in, so
// no score is reported.
using System;

namespace UnityEngine
{
    public class LocalUser
    {
        public bool authenticated { get { return false; } }

        public void Authenticate(Action<bool> callBack)
        {
            callBack(false);
        }
    }

    public class SocialPlatform
    {
    }

    public static class Social
    {
        public static SocialPlatform Active { get; } = new SocialPlatform();
        public static LocalUser localUser { get; } = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callBack)
        {
            Console.WriteLine("[Social] score " + score + " on " + board);
            if (callBack != null)
            {
                callBack(true);
            }
        }
    }
}
