/*
 * Parses the command line of a console tool that controls one fixed Windows service. Main first
 * runs IsValidArguments, which prints a usage message for each check that fails. It then builds a
 * ServiceAgentController for the service name and routes the lowercased first argument to start,
 * stop, install, uninstall or send-params. For install and uninstall, the binaries path is the
 * last entry of the installer argument list, and the controller checks that it exists as a file
 * before installing. For params, the option itself is stripped, so the service receives only the
 * values after it.
 */
using System.Configuration.Install;
using System.Linq;

namespace ServiceControllerApp
{    
    /// <summary>
    /// Main entrypoint class to start console applicaion
    /// </summary>
    class Program
    {
        /// <summary>
        /// Argument counts include the option itself: start and stop take nothing else, while
        /// params takes one to three values (lengths 2 to 4).
        /// </summary>
        const int noOfArgsforStartOrStop = 1;
        const int minNoOfArgsforParams = 2;
        const int maxNoOfArgsforParams = 4;
        const string serviceName = "PCAgentService";

        /// <summary>
        /// Entrypoint for service controller application
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            if (!IsValidArguments(args))
            {
                return;
            }

            IServiceAgent iServiceAgent = new ServiceAgentController(serviceName);

            // Matching is case-insensitive because both here and in validation the first argument
            // is lowercased.
            switch (args[0].ToLower())
            {
                case "-start":                    
                    iServiceAgent.StartService();
                    break;
                case "-stop":
                    iServiceAgent.StopService();
                    break;
                case "-installpcagent":
                    // The path must stay last, because InstallUnInstallService tests the last
                    // entry as a file path before calling the installer.
                    iServiceAgent.InstallUnInstallService(new string[] { "/LogFile=", args[1] });
                    break;
                case "-uninstallpcagent":
                    // The leading "/u" switches the installer to removing the service instead of
                    // installing it.
                    iServiceAgent.InstallUnInstallService(new string[] { "/u", "/LogFile=", args[1] });
                    break;
                case "-params":
                    // For "-params a b", the service is restarted with { "a", "b" }.
                    iServiceAgent.SendParams(args.Skip(1).ToArray());
                    break;
                default:
                    System.Console.WriteLine("Given service status type is not correct.\nIt should be either \"start\" or \"stop\"");
                    break;
            }
        }

        /// <summary>
        /// Verifies whether the command line is having correct arguments
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static bool IsValidArguments(string[] args)
        {
            bool isValid = true;

            if (args == null || args.Length == 0)
            {
                System.Console.WriteLine("Given service status type is not correct.\nIt should be either \"start\" (or) \"stop\" (or) \"params\"");
                return false;
            }

            switch (args[0].ToLower())
            {
                case "-start" :
                case "-stop":
                    // The checks in each case do not stop at the first failure, so a start with
                    // extra arguments on a missing service prints both messages.
                    if (noOfArgsforStartOrStop != args.Length)
                    {
                        System.Console.WriteLine("Invalid arguments.\n Syntax is ServiceControllerApp.exe -servicestatus");
                        isValid = false;                        
                    }

                    if (!ServiceUtllity.IsServiceExists(serviceName))
                    {
                        System.Console.WriteLine("Invalid arguments.\n Service doesnot exists");
                        isValid = false;
                    }
                    break;
                case "-installpcagent":
                case "-uninstallpcagent":
                    // This passes when the count is even, so exactly one path after the option
                    // works (length 2), or when "-sendpcstatus" appears anywhere.
                    if (!((args.Length % 2 == 0) || args.Contains("-sendpcstatus")))
                    {
                        System.Console.WriteLine("Invalid arguments.\n Syntax is ServiceControllerApp.exe -installpcagent/-uninstallpcagent <PCAgentService binaries location>");
                        isValid = false;
                    }
                    break;
                case "-params":
                    if (args.Length < minNoOfArgsforParams || args.Length > maxNoOfArgsforParams)
                    {
                        System.Console.WriteLine("Invalid arguments.\n Syntax is ServiceControllerApp.exe -params <arguments>");
                        isValid = false;
                    }

                    // Params also needs the service to be installed, checked by a case-insensitive
                    // name match.
                    if (!ServiceUtllity.IsServiceExists(serviceName))
                    {
                        System.Console.WriteLine("Invalid arguments.\n Service doesnot exists");
                        isValid = false;
                    }
                    break;
                default:
                    System.Console.WriteLine("Given service status type is not correct.\nIt should be either \"start\" (or) \"stop\" (or) \"params\"");
                    break;
            }

            return isValid;
        }
    }
}
