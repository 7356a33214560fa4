/*
 * Holds shared constants, such as the language folder's name.
 */
namespace Synoro.Products.TourPlanner.Common
{
    public sealed class TPConstants
    {
        public const string LanguageFolder = "Languages";
    }
}
