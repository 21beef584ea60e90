/*
 * Takes the remote path from the first argument, connects and opens it through Connector, and
 * prints a success line or the caught exception's message.
 */
using System;

namespace Authenticator
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With no arguments this throws, and the catch below reports it.
                string remotePath = args[0];
                string localPath = "";
                new MprWrapper.Connector(remotePath, localPath);
                Console.WriteLine("Connection and Explorer open successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
        }
    }
}
