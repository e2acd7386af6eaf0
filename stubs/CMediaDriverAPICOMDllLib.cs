// Stands in for CMediaDriverAPICOMDllLib, the C-Media USB audio driver's COM type library (output terminal type and headphone impedance, per topology filter).
using System.Collections.Generic;

namespace CMediaDriverAPICOMDllLib
{
    public class CMediaDriverAPICOMClass
    {
        private static readonly Dictionary<string, int> _terminalTypes = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> _headphoneImpedances = new Dictionary<string, int>();

        public void SetTerminalType(string topoFilterName, int terminalType)
        {
            _terminalTypes[topoFilterName] = terminalType;
        }

        public void GetHeadphoneImpedance(string topoFilterName, out int level)
        {
            _headphoneImpedances.TryGetValue(topoFilterName, out level);
        }

        public void SetHeadphoneImpedance(string topoFilterName, int level)
        {
            _headphoneImpedances[topoFilterName] = level;
        }
    }
}
