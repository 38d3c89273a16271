using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using SMPPClient.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMPPClient.Tests
{
    /// <summary>
    /// Starts the program as Program.Start joins it, on a fresh database made from the schema,
    /// and reaches into its forms.
    /// </summary>
    static class App
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static readonly List<Timer> pending = new List<Timer>();
        static frmMain last;
        static readonly List<object> engines = new List<object>();

        /// <summary>
        /// seed is SQL run on the fresh database before the program starts.
        /// </summary>
        public static frmMain Start(bool plugin = false, string seed = "", bool show = true)
        {
            string plugins = CommonData.imagePathByType(CommonData.FolderType.Plugins);
            foreach (string file in Directory.GetFiles(plugins))
                File.Delete(file);
            if (plugin)
                foreach (string file in Directory.GetFiles(CommonData.imagePathByType(CommonData.FolderType.Root) + "Plugin"))
                    File.Copy(file, plugins + Path.GetFileName(file));
            CommonData.PropertiesProvider = null;
            pending.ForEach(t => t.Stop());
            pending.Clear();
            CommonData.ClosingState = false;
            if (last != null && !last.IsDisposed)
                last.Close();
            if (last != null)
                CommonData.cmdLocal.Connection.Close();
            string folder = CommonData.imagePathByType(CommonData.FolderType.Database).Replace('\\', '/');
            using (var c = new SqliteConnection("Data Source=" + folder + "smppclient.dat"))
            {
                c.Open();
                var tables = new List<string>();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "select name from sqlite_master where type='table' and name not like 'sqlite%'";
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            tables.Add(r.GetString(0));
                }
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = string.Concat(tables.Select(t => "drop table " + t + ";"))
                        + File.ReadAllText(CommonData.imagePathByType(CommonData.FolderType.Root) + "smppclient.sql") + seed;
                    cmd.ExecuteNonQuery();
                }
            }
            // As Program.Main: under Mono the list views show their groups only with visual styles.
            Application.EnableVisualStyles();
            frmMain main = Program.Start();
            // The plug-in's finalizer clears its shared instance, so no engine may be collected.
            engines.Add(CommonData.PropertiesProvider);
            if (show)
                main.Show();
            return last = main;
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Any).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(Any).First(x => x.Name == method && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        /// <summary>
        /// Acts on the next modal dialog (a MessageBox too) once it is open, the newest where one
        /// is open over another.
        /// </summary>
        public static void OnDialog(Action<Form> act)
        {
            var timer = new Timer { Interval = 50 };
            pending.Add(timer);
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null)
                    return;
                timer.Stop();
                act(dialog);
            };
            timer.Start();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c))
                    yield return inner;
            }
        }

        /// <summary>
        /// Fills the next editor's text boxes by key and presses OK.
        /// </summary>
        public static void Answer(Dictionary<string, string> values)
        {
            OnDialog(d =>
            {
                foreach (var v in values)
                    All(d).OfType<TextBox>().First(t => t.Name == v.Key).Text = v.Value;
                ((Button)d.AcceptButton).PerformClick();
            });
        }

        public static int Scalar(string sql)
        {
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            cmd.CommandText = sql;
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }
}
