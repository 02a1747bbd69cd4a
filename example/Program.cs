// Stand-in for the setup (or InstallUtil) that runs the custom action.
using System;
using System.Collections;
using System.Configuration.Install;

namespace LoginCustomAction
{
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
            var state = new Hashtable();
            try
            {
                action.Install(state);
            }
            catch (Exception e)
            {
                action.Rollback(state);
                Console.WriteLine(e.Message);
                return 1;
            }
            action.Commit(state);
            return 0;
        }
    }
}
