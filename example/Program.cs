// Stand-in for the setup (or InstallUtil) that runs the custom action.
using System;
using System.Collections;
using System.Configuration.Install;

namespace LoginCustomAction
{
    /// <summary>
    /// Runs the custom action from the command line: each argument such as "/username=alice" has
    /// its first character dropped and is split at the first '=' into the parameter "username" with
    /// value "alice", then Install runs once, printing any exception's message and returning 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var action = new LoginCustomAction { Context = new InstallContext() };
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                action.Context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }
            try
            {
                action.Install(new Hashtable());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
