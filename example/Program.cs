// The example host: does what the mod loader and the game do, and no more.
using System;

namespace CyriBex.Example
{
    public static class Program
    {
        public static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.WriteLine(line);
        }
    }
}
