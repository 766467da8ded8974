// Stands in for the SELLAVEX Image Resizer/Rotater, a separate program. With no argument it does its
// installer's part: it writes its own folder as InstallPath. With arguments it prints them on one line
// and appends that line to SELLAVEXImageResizeRotate.log in the InstallPath folder.
using System;
using System.IO;
using Microsoft.Win32;

static class Program
{
    static void Main(string[] args)
    {
        RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SELLAVEX\\ImageResizeRotate\\");
        if (args.Length == 0)
        {
            key.SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            Console.WriteLine(key.GetValue("InstallPath"));
            return;
        }
        string line = string.Join(" ", args);
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine((string)key.GetValue("InstallPath"), "SELLAVEXImageResizeRotate.log"), line + "\n");
    }
}
