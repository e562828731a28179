using System;
using System.IO;
using System.Diagnostics;
using System.IO.Pipes;

namespace MilaVio.Common.Tools
{
    public class RallazoAnonymousPipeMgr
    {
        public void StartServer(string p_inClientProcessName)
        {
            Process pipeClient = new Process();

            // The client path is relative to the current working directory.
            pipeClient.StartInfo.FileName = @"..\..\..\debug\" + p_inClientProcessName;
            
            using (AnonymousPipeServerStream pipeServer = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            {
                Console.WriteLine("[SERVER] Current TransmissionMode: {0}.", pipeServer.TransmissionMode);

                // Pass the client process a handle to the server.
                pipeClient.StartInfo.Arguments = pipeServer.GetClientHandleAsString();
                pipeClient.StartInfo.UseShellExecute = false;
                bool res = false;
                try
                {
                    res = pipeClient.Start();
                }
                catch(Exception)
                {
                }
                // The local copy of the client handle must be released after Start, otherwise the
                // pipe never reports the client as gone. This happens whether or not the start
                // succeeded.
                pipeServer.DisposeLocalCopyOfClientHandle();

                try
                {
                    if (res)
                    {
                        // Read user input and send that to the client process.
                        using (StreamWriter sw = new StreamWriter(pipeServer))
                        {
                            sw.AutoFlush = true;

                            sw.WriteLine("SYNC");
                            // Blocks until the client has read the SYNC line, before any user text
                            // is sent.
                            pipeServer.WaitForPipeDrain();

                            Console.Write("[SERVER] Enter text: ");
                            sw.WriteLine(Console.ReadLine());
                        }
                    }
                }
                // Catch the IOException that is raised if the pipe is broken
                // or disconnected.
                catch (IOException e)
                {
                    Console.WriteLine("[SERVER] Error: {0}", e.Message);
                }

                // Only waits when the client started; otherwise there is
                // no process to wait for.
                if (res)
                    pipeClient.WaitForExit();
                pipeClient.Close();
                Console.WriteLine("[SERVER] Client quit. Server terminating.");
            }
        }
    }

}
