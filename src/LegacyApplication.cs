using System.Runtime.Serialization;

namespace MaintenanceLog
{
    // The application properties store of the earlier version of the app, read once so that App can move its settings into Preferences
    public class LegacyApplication
    {
        static LegacyApplication m_current;
        public IDictionary<string, object> Properties { get; }

        LegacyApplication()
        {
            Properties = new Dictionary<string, object>();
            string szPath = Path.Combine(FileSystem.AppDataDirectory, "PropertyStore.forms");
            if (File.Exists(szPath))
            {
                using (FileStream fs = File.OpenRead(szPath))
                {
                    DataContractSerializer dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
                    Properties = (Dictionary<string, object>)dcs.ReadObject(fs);
                }
            }
        }

        public static LegacyApplication Current
        {
            get
            {
                if (m_current == null)
                {
                    m_current = new LegacyApplication();
                }
                return m_current;
            }
        }
    }
}
