/*
 * Reads and writes named values in the 32-bit view of HKEY_LOCAL_MACHINE. A fixed table maps each
 * known value name to the key that holds it, so callers pass only the name. The name-only GetValue
 * throws for names missing from the table, because that lookup happens outside its try. SetValue
 * does the lookup inside its try and so returns false with the message instead. GetValue turns any
 * other failure into the supplied default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace Oracle.Bridge.Util
{
    /// <summary>
    /// Reads and writes bridge and EFTClient settings in the Windows registry.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WindowsRegistry : IRegistryWrapper
    {
        public const string ROOT_EFTCLIENT = @"SOFTWARE\VelviLia\EFTCLIENT\";
        public const string ROOT_ORACLE = @"SOFTWARE\VelviLia\OracleBridge\";
        public const string ROOT_EMS = @"SOFTWARE\VelviLia\EFTCLIENT\EMS\";
        public const string ROOT_PINPAD = @"SOFTWARE\VelviLia\EFTCLIENT\PINPAD\";
        public const string ROOT_LANEINFO = @"SOFTWARE\VelviLia\EFTCLIENT\LANEINFO\";

        public const string KEY_PINPAD = "PINPAD";
        public const string KEY_LANEINFO = "LANEINFO";

        public const string KEY_BRIDGEID = "BridgeId";
        public const string KEY_PP_TERMINAL_TYPE = "PP_TERMINAL_TYPE";
        public const string KEY_MERCHANTID = "MERCHANTID";
        public const string KEY_TERMINALID = "TERMINALID";
        public const string KEY_ACQUIRER = "ACQUIRER";

        public const string KEY_LANEID = "LaneId";

        /// <summary>
        /// KEY_LANEID has no entry here, so it can only be read through the overload that takes an
        /// explicit root.
        /// </summary>
        private static readonly Dictionary<string, string> RootByName = new Dictionary<string, string>{
            { KEY_PINPAD, ROOT_EFTCLIENT },
            { KEY_LANEINFO, ROOT_EFTCLIENT },
            { KEY_BRIDGEID, ROOT_ORACLE },
            { KEY_PP_TERMINAL_TYPE, ROOT_EMS },
            { KEY_MERCHANTID, ROOT_PINPAD },
            { KEY_TERMINALID, ROOT_PINPAD },
            { KEY_ACQUIRER, ROOT_PINPAD },
        };

        public T GetValue<T>(string name, T defaultValue) =>
            GetValue(RootByName[name], name, defaultValue);

        public T GetValue<T>(string root, string name, T defaultValue)
        {
            try
            {
                // Registry32 selects the 32-bit view, which on 64-bit Windows is the WOW6432Node
                // branch.
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using var key = hklm.OpenSubKey(root, false) ;
                if (key == null)
                    return defaultValue;
                // The cast happens inside the try, so a stored value of another type also yields
                // the default. For example, a string value read as int returns defaultValue.
                return (T)(key.GetValue(name) ?? defaultValue);
            }
            catch 
            {
                return defaultValue;
            }
        }

        public bool SetValue<T>(string name, T value, out string errorStr) {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var key = hklm.OpenSubKey(RootByName[name], true) ;
                if (key == null)
                {
                    key = hklm.CreateSubKey(RootByName[name], true);
                    if (key == null)
                    {
                        throw new InvalidOperationException("Failed to create key: " + RootByName[name]);
                    }
                }

                key.SetValue(name, value);
                key.Dispose();
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
                return false;
            }   
            // errorStr is assigned on both paths because an out parameter must be set before
            // returning.
            errorStr = string.Empty;
            return true;
        }
    }
}
