// Stand-in for the separate TORRITIX_STUB.exe program: it only carries the file version
// that the player's UpdateStub compares with the server's, and does nothing when started.
namespace TorritixStub
{
    static class Program
    {
        static void Main()
        {
        }
    }
}
