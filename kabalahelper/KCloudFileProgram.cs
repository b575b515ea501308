/*
 * Recognises two command-line cases: a registercloud request, and an existing .kcloud file path as
 * the first argument. It also registers a per-user Windows file association so that .kcloud files
 * launch this executable with their path as that argument.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using com.zalsalio.kabala.commons;
namespace kabalahelper
{
    class KCloudFileProgram
    {
        public static bool isRegisterKCloud(string[] args)
        {
            if (args == null || args.Length == 0) return false;
            if (args[0].ToLower().Equals("registercloud"))
            {
                return true;
            }
            return false;
        }
        public static bool isOpenKCloudFile(string[] args)
        {
            if (args == null || args.Length == 0) return false;
            // The file must exist, and the extension check ignores case.
            if (KFileTools.isFile(args[0]) && args[0].ToLower().EndsWith(".kcloud"))
            {
                return true;
            }
            return false;
        }
        public static void registerkcloud()
        {
            try
            {
                // The current user's classes: .kcloud files open with this program.
                string exe = System.Reflection.Assembly.GetEntryAssembly().Location;
                using (RegistryKey ext = Registry.CurrentUser.CreateSubKey("Software\\Classes\\.kcloud"))
                    ext.SetValue("", "kabala.kcloud");
                using (RegistryKey command = Registry.CurrentUser.CreateSubKey("Software\\Classes\\kabala.kcloud\\shell\\open\\command"))
                    command.SetValue("", "\"" + exe + "\" \"%1\"");
                KLogs.info("registerkcloud", exe);
            }
            catch(Exception re)
            {
                // Registry failures are shown to the user rather than thrown.
                MessageBox.Show(re.ToString());
            }
        }
    }
}
