// Stand-in for the UI session library that the plug-in starts first; it is not served and does nothing here.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize()
        {
        }
    }
}
