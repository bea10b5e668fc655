/*
 * Sets up the static state of UserAgent when the class is first used: the request interval, the
 * agent strings and the mobile markers. It then starts a repeating timer whose Elapsed events call
 * OnTimedEvent.
 */
#region NameSpaces
using System.Collections.Generic;
using System.Timers;
#endregion

namespace Velnefen.Net
{
    public static partial class UserAgent
    {
        /// <summary>
        /// Fills the lists and starts the timer that grants Random its turns.
        /// </summary>
        static UserAgent()
        {
            // Assigned before the timer is created, because the timer's constructor takes this
            // value. System.Timers.Timer reads it as 50 milliseconds.
            Interval = 50;

            // Eight entries, indices 0 to 7.
            agent = new List<string>
            {
                "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31",
                "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:20.0) Gecko/20100101 Firefox/20.0",
                "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)",
                "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_8_3) AppleWebKit/536.29.13 (KHTML, like Gecko) Version/6.0.4 Safari/536.29.13",
                "Opera/9.80 (Windows NT 6.1; WOW64) Presto/2.12.388 Version/12.15",
                "Mozilla/5.0 (iPhone; CPU iPhone OS 6_1_3 like Mac OS X) AppleWebKit/536.26 (KHTML, like Gecko) Version/6.0 Mobile/10B329 Safari/8536.25",
                "Mozilla/5.0 (Linux; U; Android 4.1.2; ja-jp; SC-06D Build/JZO54K) AppleWebKit/534.30 (KHTML, like Gecko) Version/4.0 Mobile Safari/534.30",
                "Mozilla/5.0 (compatible; MSIE 9.0; Windows Phone OS 7.5; Trident/5.0; IEMobile/9.0)"
            };

            // Substrings found in the iPhone, Android and Windows Phone entries above.
            mobileUserAgent = new List<string> { "iPhone", "iPad", "Android", "Windows Phone", "Mobile" };

            _timer = new System.Timers.Timer(Interval);
            _timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // Starting the timer here makes it fire from the first use of the class. Its events
            // run on thread-pool threads, and nothing in this constructor stops it.
            _timer.Start();
        }
    }
}
