// Stand-in for the scraping engine's tray helper (not the product's code). On Windows it sweeps
// the icons that ended programs left in the notification area; Mono's tray (XEmbed) keeps no such
// icons, so there is nothing to sweep.
namespace Melralia.BizOn.Scraping.UI.Framework.Util
{
    public static class TrayManager
    {
        public static void CleanByGarbageIcon()
        {
        }
    }
}
