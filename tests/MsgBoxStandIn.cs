// Stands in, in the tests alone, for the program's msgBox dialog (src/msgBox.cs, a WPF window), so
// that zDispenseAPI.cs, which shows it when the server can't be reached, compiles here. It shows nothing.
namespace MelvaZo
{
    public static class msgBox
    {
        public static void Show(object curForm, string message)
        {
        }
    }
}
