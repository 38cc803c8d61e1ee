/*
 * Builds a Thickness whose sides default to zero, so callers name only the sides they set.
 */
using Windows.UI.Xaml;

namespace MivoLin.Util
{
    class ThicknessCreater
    {
        public static Thickness NewThickness(double left = 0, double top = 0, double right = 0, double bottom = 0)
        {
            return new Thickness() { Left = left, Top = top, Right = right, Bottom = bottom };
        }
    }
}
