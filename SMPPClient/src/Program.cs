/*
 * Starts the application. Start loads Config.xml from the config folder, creates the shared log
 * and connects the database, keeping its command in CommonData. It then loads at most one plug-in
 * and builds the main form on the same settings document. LoadPlugin runs after the log exists
 * because it writes to it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SMPPClient.Database;
using SMPPClient.Forms;
using SMPPClient.Properties;

namespace SMPPClient
{
    static class Program
    {
        /// <summary>
        /// Reads the settings, opens the log and the database, loads a plug-in and shows the main
        /// window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Start runs before the message loop, so an exception from reading the settings or
            // connecting ends the program before any window shows.
            Application.Run(Start());
        }

        internal static frmMain Start()
        {
            XmlDocument config = new XmlDocument();
            // The folder path is joined to the file name without a separator, so the file is found
            // in that folder only when the path already ends with one.
            config.Load(CommonData.imagePathByType(CommonData.FolderType.Config) + "Config.xml");
            CommonData.log = new LogWriter();
            DBLayer db = new DBLayer(null);
            db.Connect();
            // SMPPLayer runs its queries on the command kept here.
            CommonData.cmdLocal = db.getCommand();
            LoadPlugin(config);
            return new frmMain(config);
        }

        /// <summary>
        /// The first type in a Plugins DLL that implements IPropertiesEngine becomes the
        /// properties provider.
        /// </summary>
        private static void LoadPlugin(XmlDocument config)
        {
            // Files are visited in the order Directory.GetFiles gives. The loop returns after the
            // first DLL with a matching type, so later files are not opened. When no DLL matches,
            // PropertiesProvider is left as it was.
            foreach (string file in Directory.GetFiles(CommonData.imagePathByType(CommonData.FolderType.Plugins), "*.dll"))
            {
                Type type = CommonData.getTypeFromAssembly(Assembly.LoadFrom(file), "IPropertiesEngine");
                if (type == null)
                    continue;
                CommonData.PropertiesProvider = (IPropertiesEngine)Activator.CreateInstance(type);
                CommonData.PropertiesProvider.Initialize(config);
                CommonData.PropertiesProvider.VerifyDatabase();
                CommonData.log.Write("Модуль загружен: " + CommonData.PropertiesProvider.Title);
                return;
            }
        }
    }
}
