/*
 * Stand-in for the repository client's installation: copies the stand-in libraries (this assembly,
 * file version 6.0.1) under the installed client's five library names, into a temporary folder, and registers each as a COM
 * class's InprocServer32 under HKEY_CLASSES_ROOT\CLSID, where the options panel looks for the client.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace DSServerMap
{
    public static class ClientInstallation
    {
        private static readonly string[] Libraries = { "HTMLOBJ.dll", "DSGATEWAY.dll", "XMLOBJ.dll", "DSSVRMAP.dll", "ITEMENUM.dll" };

        public static void Register()
        {
            string stubs = typeof(ClientInstallation).Assembly.Location;
            // The panel lowercases the registered path before it reads the file's version, so on a
            // case-sensitive file system the client is installed under a lowercase path.
            string folder = Path.Combine(Path.GetTempPath(), "dsclient");
            Directory.CreateDirectory(folder);
            for (int index = 0; index < Libraries.Length; index++)
            {
                string file = Path.Combine(folder, Libraries[index].ToLower());
                File.Copy(stubs, file, true);
                using (var key = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + new Guid(0x0d5c11e0 + index, 0, 0, new byte[8]).ToString().ToUpper() + @"}\InprocServer32"))
                    key.SetValue("", file);
            }
        }
    }
}
