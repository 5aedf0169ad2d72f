/*
 * Runs the recognizer against the single catalog document loaded by DefinitionsFile.
 */
using IXDEFEN.Devices;

namespace DaldeNor
{
    static class DeviceCatalog
    {
        public static IxdefenDevice TryRecognize(IDevice device)
        {
            return DeviceRecognizer.TryRecognize(DefinitionsFile.Definitions, device);
        }
    }
}
