// FASTREPORT STAND-IN. FastReport (report designer and renderer) can't be had here. This plain
// stand-in has the members frLayer calls: it saves and loads the .frx file it is given, and where
// the real one would design, show or print, it says so on the console with the data it was
// handed (each table and its row count).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace FastReport
{
    public enum Language { CSharp, Vb }

    public class Report
    {
        private readonly Dictionary<string, DataSet> data = new Dictionary<string, DataSet>();
        private string layout = Empty;
        private const string Empty = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Report/>\n";

        public Language ScriptLanguage { get; set; }
        public List<object> Parameters { get; } = new List<object>();
        public string FileName { get; set; }

        public void Load(string fileName)
        {
            this.layout = File.ReadAllText(fileName);
            this.FileName = fileName;
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, this.layout);
        }

        public void Clear()
        {
            this.layout = Empty;
            this.data.Clear();
        }

        public void RegisterData(DataSet ds, string name)
        {
            this.data[name] = ds;
        }

        public void Design() { this.Say("design"); }
        public void Show() { this.Say("preview"); }
        public void Prepare() { }
        public void PrintPrepared() { this.Say("print"); }

        private void Say(string what)
        {
            Console.WriteLine("FastReport stand-in: " + what + " " + Path.GetFileName(this.FileName) + ": " +
                string.Join("; ", this.data.SelectMany(d => d.Value.Tables.Cast<DataTable>()
                    .Select(t => d.Key + "." + t.TableName + " " + t.Rows.Count + " rows"))));
        }
    }
}
