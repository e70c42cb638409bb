using System;
using System.Threading;

namespace CalviNor.OpenMI.Exe.UrbanFloodSimulator
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Runs the simulation on a thread with a 64,000,000-byte stack, as the model libraries
            // may need more than the default.
            Thread thread = new System.Threading.Thread(runnerMethod, 64000000);
            thread.Start();
            // Waits for the run to end; a failure ends the process with an error.
            thread.Join();
            Console.WriteLine("Finished. Press Enter to close window");

        }

        private static void runnerMethod()
        {
            OpenMiRunner.RunUrbanFloodSimulator(Environment.CurrentDirectory);
        }

    }
}
