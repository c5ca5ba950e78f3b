// Stand-in for the maker's native DllWrapper.Weblog (registration after a web purchase, start-up
// page check). It refuses every code and has no page to show.
namespace DllWrapper.Weblog
{
    public class WebPage
    {
    }

    public class Weblog
    {
        public bool Register(string email, string code)
        {
            return false;
        }

        public WebPage CheckWebPageUrlOnStart()
        {
            return null;
        }
    }
}
