/*
 * Wraps a FastReport report for the reports folder: loadFrx loads a named report file and
 * registers a DataSet under the name "ds", then Start opens it in design, preview or print mode.
 * When the file is missing, loadFrx creates and saves an empty report, and Start opens the
 * designer whatever mode is asked, until a later loadFrx finds the file.
 */
using System.Data;
using System.IO;
using FastReport;
using SMPPClient.Forms;

namespace SMPPClient.Reports
{
    public class frLayer
    {
        public enum Mode { Design = 0, Preview, Print, Default }

        Report fr;
        /// <summary>
        /// Set by loadFrx; any value other than Default overrides the mode passed to Start.
        /// </summary>
        private Mode forceMode = Mode.Default;

        frmMain mdiParent;

        public frLayer(frmMain f)
        {
            this.mdiParent = f;
            this.fr = new Report();
            this.fr.ScriptLanguage = FastReport.Language.CSharp;
        }

        public void loadFrx(string FileName, DataSet ds)
        {
            this.fr.Parameters.Clear();
            if (File.Exists(CommonData.imagePathByType(CommonData.FolderType.Reports) + FileName))
            {
                this.fr.Load(CommonData.imagePathByType(CommonData.FolderType.Reports) + FileName);
                this.forceMode = Mode.Default;
            }
            else
            {
                this.fr.Clear();
                this.fr.FileName = CommonData.imagePathByType(CommonData.FolderType.Reports) + FileName;
                // Saving the empty report creates the file, so a later loadFrx with the same name
                // takes the load branch.
                this.fr.Save(this.fr.FileName);
                this.forceMode = Mode.Design;
            }
            this.fr.RegisterData(ds, "ds");            
        }

        public void Start(Mode mode)
        {
            if (this.forceMode != Mode.Default)
            {
                mode = this.forceMode;
            }
            switch (mode)
            {
                case Mode.Design:
                    this.fr.Design();
                    break;
                case Mode.Preview:
                    this.fr.Show();
                    break;
                case Mode.Print:
                    // PrintPrepared prints pages that are already prepared, so Prepare must run
                    // first.
                    this.fr.Prepare();
                    this.fr.PrintPrepared();
                    break;
                default:
                    this.fr.Show();
                    break;
            }
        }
    }    
}
