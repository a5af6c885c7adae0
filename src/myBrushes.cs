/*
 * Brushes read once from application resources; a missing or non-brush resource leaves null.
 */
using System.Windows;
using System.Windows.Media;

namespace MelvaZo
{
    public class myBrushes
    {
        public static Brush yes = Application.Current.Resources["mintGreen"] as Brush;
        public static Brush no = Application.Current.Resources["Burgundy2"] as Brush;
    }
}
