using System;
using System.Windows.Forms;
using System.Globalization;

using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;

namespace Imbo
{
    /// <summary>
    /// The AddIn class is the main entry point into MicroStation.
    /// All Addin classes derive from the Bentley.MstnPlatformNET.AddIn class. 
    /// This class is instantiated by MicroStation when the AddIn Library is loaded.
    /// The class constructor accepts the .Net class factory and mdlDesc as arguments,
    /// the class factory is required to access native MicroStation functionality from
    /// .Net managed applications and AddIns. The mdlDesc is the native MicroStation 
    /// object that represents the .NET AddIn assembly.
    /// </summary>
    [AddIn(MdlTaskID = "IMBO", KeyinTree = "commands.xml")]
    public class Imbo : AddIn
    {
        private static Imbo s_instance;

        internal static Imbo Instance
        {
            get { return s_instance; }
        }

        
        public static bool TrialMode = true;
        public static string Verzia = "1.03";
        /// <summary>
        /// Only applies while TrialMode is set; VykresliBody stops after this many points.
        /// </summary>
        public const int TrialModeMaxPointsCount = 25;

        private Imbo(IntPtr mdlDesc) : base(mdlDesc)
        {
            NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Info, "IMBO " + Verzia + " spustený"));
            // The licence is checked once, when the add-in loads.
            TrialMode = !Nacitanie.TestujLicenciu();
        }

        protected override int Run(String[] commandLine)
        {
            // Instance is assigned only here, not in the constructor.
            s_instance = this;
            return 0;
        }

        public void UkazVerziu(string unparsed)
        {
            NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Info, "IMBO verzia " + Verzia, "", 0, OutputMessageAlert.Dialog));
        }

        public void Import(string unparsed)
        {
            try
            {
                // The key-in argument scales text height and width. For example, "0.5" halves
                // them. A missing or invalid argument gives 1.0.
                if (!Double.TryParse(unparsed, NumberStyles.Float, CultureInfo.InvariantCulture, out double dXY))
                    dXY = 1.0;
                if (!Nacitanie.VyberSubor())
                {
                    return;
                }
                if (!Nacitanie.NacitajBody())
                {
                    return;
                }
                Vykreslenie.VykresliBody(Nacitanie.body, dXY, TrialMode);
            }
            catch (Exception ex)
            {
                NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Error, "IMBO: import zlyhal: " + ex.Message));
                return;
            }
        }
    }
}
