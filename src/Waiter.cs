/*
 * The constructor makes every page appearance count as activity on home.ip. start() stamps the
 * last action and arms the check. run() blocks its caller, polling once a second; after
 * App.mp.m_nTimeOut idle seconds it disarms and, on the main thread, flags home.ip to log out.
 */
namespace MaintenanceLog.Views
{
    // Inactivity log-out: once a user has logged in, returns to Home after App.mp.m_nTimeOut seconds without activity
    public class Waiter
    {
        static bool m_bLoggedIn = false;

        public Waiter()
        {
            m_bLoggedIn = false;
            App.mp.PageAppearing += (s, e) => home.ip.ActivityOccurred();
        }

        public static void start()
        {
            home.ip.m_dtLastAction = DateTime.Now;
            m_bLoggedIn = true;
        }

        public static void run()
        {
            home hm = home.ip;
            // The loop ends once home.ip refers to a different home instance, so each loop lasts
            // only while its own home is current.
            while (hm == home.ip)
            {
                Thread.Sleep(1000);
                if (m_bLoggedIn && (DateTime.Now - home.ip.m_dtLastAction).TotalSeconds >= App.mp.m_nTimeOut)
                {
                    // Disarmed before queuing, so each login queues the log-out only once.
                    m_bLoggedIn = false;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        home.ip.m_bLogOut = true;
                        home.ip.ActivityOccurred();
                    });
                }
            }
        }
    }
}
