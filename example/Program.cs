/*
 * Builds the resource manager before checking the argument count, so the usage text can already
 * appear in the culture given as the fifth argument. With at least four arguments, it passes the
 * first as the GWP URL and the next three as object, command and parameters to one synchronous
 * call. It then fills each reply field into the first placeholder of the RESULT, MESSAGE and DATA
 * strings. The exit code is 1 only for too few arguments and 0 otherwise, even when the reply
 * reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommunicationLayer_GWPAuth;
using ResourceMgr;

namespace Example
{
    /// <summary>
    /// Example of both libraries: sends one command to a GWP web service with KCommunicationsLayer
    /// and prints the reply through the strings that KResourceMgr reads for the given culture.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string strCulture = (args.Length > 4) ? args[4] : "en_GB";
            string strResourceDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            KResourceMgr objResourceMgr = new KResourceMgr("Example", strCulture, strResourceDir);
            if (args.Length < 4)
            {
                Console.WriteLine(objResourceMgr.fnGetResourceString("USAGE"));
                return 1;
            }

            KCommunicationsLayer objCommunicationsLayer = new KCommunicationsLayer();
            objCommunicationsLayer.GWPWebServiceURL = args[0];
            // The relative path is resolved against the current working directory, so the log
            // lands wherever the program is started from.
            objCommunicationsLayer.EventLogger = new KSecure.KEventLogger("example.log");
            KCommEventArgs objResult = objCommunicationsLayer.fnExecuteCommand_Sync_GWP(args[1], args[2], args[3]);

            Console.WriteLine(objResourceMgr.fnGetResourceString("RESULT", new List<string> { objResult.m_bResult.ToString() }));
            Console.WriteLine(objResourceMgr.fnGetResourceString("MESSAGE", new List<string> { objResult.m_strMessage }));
            Console.WriteLine(objResourceMgr.fnGetResourceString("DATA", new List<string> { objResult.m_strResultData }));
            return 0;
        }
    }
}
