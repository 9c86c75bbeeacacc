using System;

namespace Uninstall
{
    /// <summary>
    /// Entry point run from the installed-programs list; it launches msiexec and returns without
    /// waiting, so no exit code from the installer is passed back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            //Takes an argument form the uninstall string which is invoked by the add remove programs list
            //This is in the form of /U={GUI}

            foreach (string item in args)
            {
                // Splitting on every '=' means a value containing '=' is cut at the first one;
                // only items[1] is used.
                string[] items = item.Split(new char[] { '=' });

                // Arguments without '=' or not keyed /u (any case) are ignored, and each matching
                // argument starts its own msiexec.
                if (items.Length > 1 && items[0].ToLower() == "/u")
                {
                    //Get the unique product GUI passed in the argument.
                    string productCode = items[1];

                    //Get the folder path where msiexec.exe is located. Avoids hard coding the x86-x64 location bit
                    string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    //Start the Windows installer
                    System.Diagnostics.Process p = new System.Diagnostics.Process();

                    //Point to the program install
                    p.StartInfo.FileName = systemFolder + "\\msiexec.exe";

                    //Use /I as the custom install due to the fact that the /x works as a normal uninstall
                    p.StartInfo.Arguments = " /i \"" + productCode.Replace("\"", "") + "\"";

                    //Start the process
                    p.Start();
                }

            }
        }
    }
}
