// Stand-in for devcon.exe, the Windows device console, embedded as the devcon32 and devcon64
// resources. "remove @<instance id> ..." deletes each device instance's key under
// HKLM\SYSTEM\CurrentControlSet\Enum and says how many devices it removed.
using System;
using Microsoft.Win32;

namespace SynoFen.Stubs
{
    static class Devcon
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("remove", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("The stand-in knows only: devcon remove @<instance id> ...");
                return 3;
            }

            int removed = 0;
            RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum", true);
            for (int i = 1; i < args.Length; i++)
            {
                string instanceId = args[i].Substring(1);
                if (args[i].StartsWith("@") && enumKey != null && enumKey.OpenSubKey(instanceId) != null)
                {
                    enumKey.DeleteSubKeyTree(instanceId);
                    Console.WriteLine(instanceId + "    : Removed");
                    removed++;
                }
            }
            Console.WriteLine("{0} device(s) were removed.", removed);
            return 0;
        }
    }
}
