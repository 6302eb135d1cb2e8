// Stands in for WPF's MessageBox, which Mono lacks, so that FlashAirDownloader's Classes compile
// into the tests: a message the program would show fails the test instead.
namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            throw new InvalidOperationException(messageBoxText);
        }
    }
}
