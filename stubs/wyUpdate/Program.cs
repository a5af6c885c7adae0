// Stands in for wyUpdate.exe, the updater that src/login.xaml.cs runs as
// "wyUpdate.exe /quickcheck /justcheck /noerr" before sign-in. It always answers "no update
// available" with exit code 0, so MelvaZo starts without a message.
namespace MelvaZo.Stubs.WyUpdate;

public static class Program
{
    public static int Main(string[] args) => 0;
}
