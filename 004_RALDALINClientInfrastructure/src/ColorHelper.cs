/*
 * Converts a Color to and from its web text form through WebColorConverter, for example Color.Red
 * to "Red" and "#FF0000" back to a Color.
 */
namespace RALDALIN.Client.Infrastructure
{
    using System.Drawing;
    using System.Web.UI.WebControls;

    public class ColorHelper
    {
        public static string ColorToString(Color color)
        {
            WebColorConverter converter = new WebColorConverter();
            return converter.ConvertToString(color);
        }

        public static Color StringToColor(string color)
        {
            WebColorConverter converter = new WebColorConverter();
            return (Color)converter.ConvertFromString(color);
        }
    }
}
