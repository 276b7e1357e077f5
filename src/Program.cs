using System;

namespace BelveNex.SMC.Managers
{
    /// <summary>
    /// The command-line start.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("The command-line start is not joined yet.");
            return 1;
        }
    }
}
