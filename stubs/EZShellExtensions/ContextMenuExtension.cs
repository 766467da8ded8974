// Stands in for LogicNP's EZShellExtensions library, which cannot be had here: only what ElreTo
// calls, and the three calls through which the shell drives a context-menu extension.
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TargetExtensionAttribute : Attribute
    {
        public TargetExtensionAttribute(string extension, bool register) { Extension = extension; }
        public readonly string Extension;
    }

    public class ShellMenu
    {
        public readonly List<ShellMenuItem> Items = new List<ShellMenuItem>();

        public ShellMenuItem AddItem(string caption, string verb, string helpText)
        {
            var item = new ShellMenuItem { Caption = caption, Verb = verb, HelpText = helpText };
            Items.Add(item);
            return item;
        }
    }

    public class ShellMenuItem
    {
        public string Caption, Verb, HelpText;
        public bool HasSubMenu;
        public readonly ShellMenu SubMenu = new ShellMenu();
        public Bitmap Bitmap;
        public void SetBitmap(Bitmap bitmap) { Bitmap = bitmap; }
    }

    public class GetMenuitemsEventArgs
    {
        public readonly ShellMenu Menu = new ShellMenu();
    }

    public class ExecuteItemEventArgs
    {
        public ExecuteItemEventArgs(ShellMenuItem item) { MenuItem = item; }
        public readonly ShellMenuItem MenuItem;
    }

    public abstract class ContextMenuExtension
    {
        public string[] TargetFiles { get; private set; }

        protected abstract bool OnInitialize();
        protected abstract void OnGetMenuItems(GetMenuitemsEventArgs e);
        protected abstract bool OnExecuteMenuItem(ExecuteItemEventArgs e);

        // The shell's calls: hand over the selection, get the menu, run one of its items.
        public bool Initialize(string[] files)
        {
            TargetFiles = files;
            return OnInitialize();
        }

        public ShellMenu GetMenu()
        {
            var e = new GetMenuitemsEventArgs();
            OnGetMenuItems(e);
            return e.Menu;
        }

        public bool ExecuteMenuItem(ShellMenuItem item) => OnExecuteMenuItem(new ExecuteItemEventArgs(item));

        public static void RegisterExtension(Type t) => UpdateRegistry(t, true);
        public static void UnRegisterExtension(Type t) => UpdateRegistry(t, false);

        static void UpdateRegistry(Type t, bool register)
        {
            foreach (TargetExtensionAttribute a in t.GetCustomAttributes(typeof(TargetExtensionAttribute), false))
            {
                string key = a.Extension + @"\shellex\ContextMenuHandlers\" + t.FullName;
                if (register)
                    using (var k = Registry.ClassesRoot.CreateSubKey(key)) k.SetValue("", t.GUID.ToString("B"));
                else
                    Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            }
        }
    }
}
