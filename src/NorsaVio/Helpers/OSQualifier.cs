/*
 * Returns one of five per-platform values according to a stored OS type. The constructor sets that
 * type to Windows and nothing here changes it, so GetOSValue returns the Windows argument.
 */
using NorsaVio.Environment.Map;
using UnityEngine;

namespace NorsaVio.Helpers
{
    public class OSQualifier
    {
        private OSType _osType;

        public OSQualifier()
        {
            _osType = OSType.Windows;
        }
        
        public T GetOSValue<T>(
            T valueEditor,
            T valueWindows,
            T valueAndroid,
            T valueIos,
            T valueDefault)
        {
            // Any type without a case here, such as Unk, yields valueDefault.
            switch (_osType)
            {
                case OSType.Editor:
                    return valueEditor;
                case OSType.Windows:
                    return valueWindows;
                case OSType.Android:
                    return valueAndroid;
                case OSType.Ios:
                    return valueIos;
            }

            return valueDefault;
        }
        
        public bool IsDefault() => _osType == OSType.Editor || _osType == OSType.Unk;
    }
}
