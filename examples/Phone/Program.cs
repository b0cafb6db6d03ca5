using System;

namespace SetupCompanion.Phone
{
    public static class Program
    {
        /// <summary>Starts the app, then reads one command a line from standard input and prints the screen after each.</summary>
        public static void Main()
        {
            using (var phone = new Phone())
            {
                Console.Write(phone.Start());
                Console.WriteLine("commands: " + Phone.Commands);
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine("> " + line);
                        Console.Write(phone.Do(line));
                    }
                }
            }
        }
    }
}
