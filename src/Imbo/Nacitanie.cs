/*
 * Loads import input. TestujLicenciu validates a licence file. VyberSubor asks for an input file
 * and stores its path in vstupny_subor. NacitajBody must run after VyberSubor: it reads that path
 * and fills the static list body, which the drawing step then uses.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Imbo
{
    public class Nacitanie
    {
        public static string licencny_subor = string.Empty;
        public static string vstupny_subor = string.Empty;

        private static OpenFileDialog openFileDialog1;
        private static skllruntime.Licence licence;
        
        public static List<Bod> body;
        

        public static bool TestujLicenciu()
        {
            // A null result means the variable is undefined, and the method returns false without
            // a message.
            string msetDir = ConfigurationManager.GetVariable("MSET_DIR");
            if(msetDir == null)
            {
                return false;
            }
            // The directory value is joined to the file name with no separator, so it must already
            // end with one.
            licencny_subor = msetDir + "mset.lic";

            licence = new skllruntime.Licence("MSET10", "mset.lic");
            if (licence.Validate(licencny_subor))
            {
                return true;
            }
            NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Info, "IMBO pracuje v trial móde", "IMBO pracuje v trial móde"));
            return false;
        }

        public static bool VyberSubor()
        {
            // The dialog opens in the folder of the active design file.
            string activeFileName = Session.Instance.GetActiveDgnFile().GetFileName();
            openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = Path.GetDirectoryName(activeFileName);
            openFileDialog1.DefaultExt = @"txt";
            openFileDialog1.Filter = "Textové súbory (*.txt)|*.txt|Všetky súbory (*.*)|*.*";
            openFileDialog1.Title = "IMBO: Vyber vstupný súbor";
            NotificationManager.OutputPrompt("IMBO: Vyber vstupný súbor");

            bool _result = (openFileDialog1.ShowDialog() == DialogResult.OK);
            // The prompt is cleared whether the user confirmed or cancelled. On cancel,
            // vstupny_subor keeps its previous value.
            NotificationManager.OutputPrompt("");
            if (_result)
                vstupny_subor = openFileDialog1.FileName;
            return _result;
        }

        public static bool NacitajBody()
        {
            // The list is rebuilt on every call. A line that fails to parse is only logged.
            body = new List<Bod>();
            // A missing or unreadable file throws here, out of this method.
            string[] riadky = File.ReadAllLines(vstupny_subor);
            StringBuilder sb = new StringBuilder();
            // c is the 1-based line number shown in the log. Blank lines also fail to parse and
            // are logged, since an empty field can't be parsed as a number.
            int c = 0;
            foreach (string riadok in riadky)
            {
                c++;
                Bod bod = new Bod();
                if (!bod.NacitajRiadok(riadok))
                    sb.AppendLine(string.Format("Chyba zaznamenaná v riadku č. {0}: {1}", c, riadok));
                else
                    body.Add(bod);
            }
            // The import stops only if the user chooses to see the log. Answering No continues
            // with the lines that parsed.
            if (sb.Length > 0)
            {
                if (MessageBox.Show("Pri načítaní bodov boli zaznamenané chyby.\r\nZobraziť protokol?", "Import prerušený", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    sb.AppendLine("");
                    sb.AppendLine("Vstupný súbor: '" + vstupny_subor + "'");
                    // The log ends with the input path and opens in Notepad through a temp file.
                    Gadgets.NotepadInfo(sb.ToString());
                    return false;
                }
            }
            return true;
        }
    }
}
