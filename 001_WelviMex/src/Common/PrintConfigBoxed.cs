namespace WelviMex.Common
{
    /// <summary>
    /// print config can not implement the notify pattern because of how it passes files back and forth in to inherited classes
    /// so class this makes for a lightweight way to implement it using the composition pattern.
    /// </summary>
    public class PrintConfigBoxed : System.ComponentModel.INotifyPropertyChanged
    {
        PrintConfig pc;
        PrintConfig pcBackup;

        public PrintConfigBoxed()
        {
            pc = new PrintConfig();
            pcBackup = new PrintConfig();
        }

        public PrintConfigBoxed(PrintConfig pc, PrintConfig pcBackup)
        {
            this.pc = pc;
            this.pcBackup = pcBackup;
        }

        // Notify pattern boilerplate code
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            // The event field is null while nothing is subscribed, so invoking it unchecked would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public PrintConfig Pc
        {
            get
            {
                return pc;
            }
            set
            {
                // Only replacing the whole object raises the event; edits inside the current
                // PrintConfig do not.
                pc = value;

                NotifyPropertyChanged("Pc");
            }
        }

        public PrintConfig PcBackup
        {
            get
            {
                return pcBackup;
            }
            set
            {
                // Setting the backup raises no event, so UpdateBackup notifies nobody.
                pcBackup = value;
            }
        }

        public void UpdateBackup()
        {
            // If Clone returns something other than a PrintConfig, "as" leaves the backup null.
            PcBackup = Pc.Clone() as PrintConfig;
        }

        public bool IsBackupDifferent()
        {
            return !WelviMex.Basic.HeMe.ValueEqual( Pc, PcBackup );
        }
    }
}
