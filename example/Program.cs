using System;

namespace Example
{
    /// <summary>Reads the host's commands, one a line, from standard input.</summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new Host(Console.WriteLine);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                host.Execute(line);
            }
        }
    }
}
