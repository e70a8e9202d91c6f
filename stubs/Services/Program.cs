// Stand-ins for the outside servers the program talks to, in one small program on loopback:
// see StandIns.cs. Started by the README's command, or by the tests in-process.
namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInServer.Build(args).Run();
        }
    }
}
