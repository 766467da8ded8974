// Stands in for Windows Explorer and regasm. Usage: ShellHost.exe register | unregister | [VERB] FILE...
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using LogicNP.EZShellExtensions;

static class Program
{
    static void Main(string[] args)
    {
        if (args[0] == "register" || args[0] == "unregister")
        {
            Type attribute = args[0] == "register" ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            // Finds the first public method that carries the COM register or unregister attribute
            // and invokes it statically with the type, as regasm does.
            typeof(ElreTo.ElreTo).GetMethods().First(m => m.IsDefined(attribute, false)).Invoke(null, new object[] { typeof(ElreTo.ElreTo) });
            Console.WriteLine(args[0] + "ed");
            return;
        }
        // A first argument that is not an existing file is taken as a verb; the remaining
        // arguments are the selection, made absolute with GetFullPath.
        string verb = File.Exists(args[0]) ? null : args[0];
        var extension = new ElreTo.ElreTo();
        extension.Initialize(args.Skip(verb == null ? 0 : 1).Select(Path.GetFullPath).ToArray());
        ShellMenu menu = extension.GetMenu();
        Print(menu, "");
        // Prints True or False as returned by ExecuteMenuItem.
        if (verb != null)
            Console.WriteLine(extension.ExecuteMenuItem(Find(menu, verb)));
    }

    /// <summary>
    /// Recurses into every item's SubMenu, adding four spaces of indent per level.
    /// </summary>
    static void Print(ShellMenu menu, string indent)
    {
        foreach (ShellMenuItem item in menu.Items)
        {
            string bitmap = item.Bitmap == null ? "" : " [bitmap]";
            Console.WriteLine($"{indent}{item.Verb}: {item.Caption} - {item.HelpText}{bitmap}");
            Print(item.SubMenu, indent + "    ");
        }
    }

    /// <summary>
    /// Searches depth first, so an item's submenu is checked before its later siblings; it gives
    /// null when no verb matches.
    /// </summary>
    static ShellMenuItem Find(ShellMenu menu, string verb) =>
        menu.Items.Select(i => i.Verb == verb ? i : Find(i.SubMenu, verb)).FirstOrDefault(i => i != null);
}
