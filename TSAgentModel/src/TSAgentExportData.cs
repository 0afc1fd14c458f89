/*
 * Bundles a driver table dump with service data for one export.
 */
using System.Xml.Serialization;
using TSAgentModel;

namespace TSAgentModel
{
    public class TSAgentExportData
    {
        public DriverDump Driver { get; set; }
        public TSAgentData Service { get; set; }
    }
}
