// Stand-in for the programmer host's logger: each formatted line goes to the console.
using System;

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        public void Info(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger();
        }
    }
}
