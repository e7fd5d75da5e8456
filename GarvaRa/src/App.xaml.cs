using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using service.ini;

namespace GarvaRa
{
    /// <summary>
    /// GardeLin's start: keeps the command-line arguments for MainWindow (-Iconize, -VerySilent,
    /// -Show) and applies the language chosen in the options before MainWindow is shown.
    /// </summary>
    public partial class App : Application
    {
        public static List<string> argsList = new List<string>();

        protected override void OnStartup(StartupEventArgs e)
        {
            argsList.AddRange(e.Args);
            string language = new IniFile(varglobal.default_ini_path).IniReadValue("LANGUAGE", "current_language", "");
            if (language != "")
            {
                GarvaRa.Properties.Resources.Culture = new CultureInfo(language);
            }
            base.OnStartup(e);
        }
    }
}
