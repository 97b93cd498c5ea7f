/*
 * Creates and reads Windows .lnk shortcuts through the WScript.Shell COM object, using late-bound
 * dynamic calls.
 */
using System;

namespace AutoUpdate2
{
    internal static class ShortcutHelper
    {
        public static void CreateShortcut(string lnkFilePath, string targetPath, string workingDirectory, string iconLocation = null, string args = "")
        {
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            dynamic windowsShell = Activator.CreateInstance(t);
            // CreateShortcut opens an existing .lnk or starts a new one in memory. Nothing is
            // written to disk until Save.
            var shortcut = windowsShell.CreateShortcut(lnkFilePath);
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = args;
            shortcut.WorkingDirectory = workingDirectory;
            if (iconLocation != null)
                shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }

        public static string GetTargetPath(string lnkFilePath)
        {
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            dynamic windowsShell = Activator.CreateInstance(t);
            // The shortcut is only loaded to read it back and is never saved, so the file stays
            // unchanged.
            var shortcut = windowsShell.CreateShortcut(lnkFilePath);
            return shortcut.TargetPath;
        }
    }
}
