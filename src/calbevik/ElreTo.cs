/*
 * Adds Windows Explorer context-menu entries for image files and hands the selected pictures to an
 * external resize/rotate program, using LogicNP.EZShellExtensions. OnGetMenuItems builds the menu
 * and tags each entry with a verb string. OnExecuteMenuItem later matches that verb to choose an
 * action. Before any action, it reads the program's install folder from the current user's
 * registry. For the batch actions it copies the selection into a subfolder and starts the program
 * on that subfolder. The static registration functions hook the class into COM registration.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using LogicNP.EZShellExtensions;
using System.Runtime.InteropServices;

namespace ElreTo
{

    // Exposed to COM under a fixed GUID; each TargetExtension attribute adds one file extension
    // for which the menu is offered.
    [ComVisible(true)]
    [Guid("E8742B2D-7246-45FD-9159-0CEC13C2A98D")]
    [TargetExtension(".bmp", true)]
    [TargetExtension(".cut", true)]
    [TargetExtension(".dds", true)]
    [TargetExtension(".exr", true)]
    [TargetExtension(".g3", true)]
    [TargetExtension(".gif", true)]
    [TargetExtension(".hdr", true)]
    [TargetExtension(".ico", true)]
    [TargetExtension(".iff", true)]
    [TargetExtension(".jif", true)]
    [TargetExtension(".jng", true)]
    [TargetExtension(".jpeg", true)]
    [TargetExtension(".jpg", true)]
    [TargetExtension(".jpe", true)]
    [TargetExtension(".jp2", true)]
    [TargetExtension(".j2c", true)]
    [TargetExtension(".j2k", true)]
    [TargetExtension(".koala", true)]
    [TargetExtension(".lbm", true)]
    [TargetExtension(".mng", true)]
    [TargetExtension(".pcd", true)]
    [TargetExtension(".pcx", true)]
    [TargetExtension(".pfm", true)]
    [TargetExtension(".pbm", true)]
    [TargetExtension(".pgm", true)]
    [TargetExtension(".ppm", true)]
    [TargetExtension(".png", true)]
    [TargetExtension(".psd", true)]
    [TargetExtension(".pict", true)]
    [TargetExtension(".raw", true)]
    [TargetExtension(".ras", true)]
    [TargetExtension(".sgi", true)]
    [TargetExtension(".tga", true)]
    [TargetExtension(".targa", true)]
    [TargetExtension(".tiff", true)]
    [TargetExtension(".tif", true)]
    [TargetExtension(".wbmp", true)]
    [TargetExtension(".xbm", true)]
    [TargetExtension(".xpm", true)]
    public class ElreTo : ContextMenuExtension
    {
        #region Constructor, destructor
        public ElreTo()
            : base()
        {
        }
        #endregion

        protected override bool OnInitialize()
        {

            return true;
        }

        protected override void OnGetMenuItems(GetMenuitemsEventArgs e)
        {
            // The icon comes from an embedded resource and is reloaded on every menu build. The
            // name must match the resource name in the assembly exactly, or the stream is null and
            // the Bitmap constructor fails.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ElreTo.SELLAVEX_Rotate_and_Resize.bmp");
            Bitmap bmp = new Bitmap(stream);

            // Selecting several files gives a parent item with two batch sub-items, and a single
            // file gives one edit item. The verb strings "menuitem1" to "menuitem3" are what
            // OnExecuteMenuItem compares against, so they must stay in step.
            if (TargetFiles.Length > 1)
            {
                ShellMenuItem parentItem = e.Menu.AddItem("SELLAVEX Image Resizer/Rotater", "parentitem", "Parent Folder");
                parentItem.HasSubMenu = true;
                parentItem.SetBitmap(bmp);
                parentItem.SubMenu.AddItem("Normalize selected pictures", "menuitem2", "Normalize orientation of pictures.");
                parentItem.SubMenu.AddItem("Resize selected pictures", "menuitem3", "Resize selected pictures to a new target folder.");
            }
            else
            {
                ShellMenuItem editItem = e.Menu.AddItem("Edit with SELLAVEX Image Resizer/Rotater", "menuitem1", "Edit picture with SELLAVEX Image Software");
                editItem.SetBitmap(bmp);
            }
        }

        protected override bool OnExecuteMenuItem(ExecuteItemEventArgs e)
        {

            //this gets the correct path and launches the program with the selected image.

            string appPath = "";
            // CreateSubKey opens the key or creates it if absent, so key is not null here. A
            // missing InstallPath value ends the call with false before any files are touched.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SELLAVEX\\ImageResizeRotate\\");
            if (key.GetValue("InstallPath") != null)
            {
                appPath = (string)key.GetValue("InstallPath");
            }
            else
            {
                return false;
            }

            // Only the first selected file is passed, wrapped in quotes so paths containing spaces
            // reach the program as one argument.
            if (e.MenuItem.Verb == "menuitem1")
            {

                System.Diagnostics.Process.Start(appPath + "\\SELLAVEXImageResizeRotate.exe", "\"-open\" \"" + TargetFiles[0] + "\"");
                return true;
            }

            // Copies the selection into a "Normalized" folder beside the first selected file, then
            // starts the program with "-normalize", that folder and "-context". For example,
            // C:\Pics\a.jpg becomes C:\Pics\Normalized\a.jpg. Files from other folders land in the
            // same place.
            if (e.MenuItem.Verb == "menuitem2")
            {

                //Create a new Directory
                String folderName = Path.GetDirectoryName(TargetFiles[0]);
                DirectoryInfo dirInfo;
                try
                {
                    // CreateDirectory also succeeds when the folder already exists and returns its
                    // DirectoryInfo, whose FullName is passed to the program.
                    dirInfo = Directory.CreateDirectory(folderName + @"\Normalized");
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                    return false;
                }

                //copy the target files.
                for (int i = 0; i < TargetFiles.Length; i++)
                {
                    try
                    {
                        // File.Copy is called without overwrite, so it throws if a file of the
                        // same name is already in the folder, for example on a repeated run. The
                        // first failure shows the exception text and returns false. Earlier copies
                        // stay in place and the program is not started.
                        System.IO.File.Copy(TargetFiles[i], folderName + "\\Normalized\\" + Path.GetFileName(TargetFiles[i]));
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.ToString());
                        return false;
                    }
                }
                //launch the application with the "-context" tag.

                System.Diagnostics.Process.Start(appPath + "\\SELLAVEXImageResizeRotate.exe", "\"-normalize\" \"" + dirInfo.FullName + "\" \"-context\"");
                return true;
            }

            // Follows the same steps as the normalize branch, but uses a "Resized" folder and the
            // "-resize" argument. The same rules apply on copy failure and for existing files.
            if (e.MenuItem.Verb == "menuitem3")
            {

                //Create a new Directory
                String folderName = Path.GetDirectoryName(TargetFiles[0]);
                DirectoryInfo dirInfo;
                try
                {
                    dirInfo = Directory.CreateDirectory(folderName + @"\Resized");
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                    return false;
                }

                //copy the target files.
                for (int i = 0; i < TargetFiles.Length; i++)
                {
                    try
                    {
                        System.IO.File.Copy(TargetFiles[i], folderName + "\\Resized\\" + Path.GetFileName(TargetFiles[i]));
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.ToString());
                        return false;
                    }
                }
                //launch the application with the "-context" tag.

                System.Diagnostics.Process.Start(appPath + "\\SELLAVEXImageResizeRotate.exe", "\"-resize\" \"" + dirInfo.FullName + "\" \"-context\"");
                return true;
            }

            // Any verb not matched above is left unhandled and reports false.
            return false;
        }

        #region Registration Functions

        // Run during COM registration of the assembly. The Type argument is ignored, and the class
        // always registers itself through the library.
        [ComRegisterFunction()]
        public static void Register(Type t)
        {
            ElreTo.RegisterExtension(typeof(ElreTo));
        }

        [ComUnregisterFunction()]
        public static void UnRegister(Type t)
        {
            // Counterpart of Register, run at COM unregistration to remove the extension.
            ElreTo.UnRegisterExtension(typeof(ElreTo));
        }

        #endregion

    }
}
