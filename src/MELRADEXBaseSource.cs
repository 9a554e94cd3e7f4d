/*
 * Holds the single shared MELRADEXBase instance, created with default settings the first time
 * cMELRADEX is read, and gives access to text messages stored in a manifest resource whose name
 * ends in ".spitext.resources". TextResourceMgr finds that resource once under a lock and caches
 * the result. The MELRADEX_Msg overloads look up messages by key or number through it and fall
 * back to "Undefined Msg: " plus the key. When the UI culture is not English and logging is
 * active, they also write the English text to the log. Error paths check
 * IsMELRADEXCommonInitialized before reporting, so a failed lookup does not create the shared
 * instance. The class also provides version strings, a public-key-token check and a cached
 * application path.
 */
using LandaRia;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

/// <summary>
/// This module is a global module with public functions, methods and constants available
/// throughout the program.
/// </summary>
internal static class MELRADEXBaseSource
{
    /// <summary>
    /// Guards m_TextResourceMgr and m_MsgInit during lookup and re-initialization.
    /// </summary>
    private static readonly object m_LockTextResourceMgr = new object();
    /// <summary>
    /// Set to false when no resource is found or a MissingManifestResourceException occurs.
    /// </summary>
    private static bool m_MELRADEX_MsgEnabled = true;
    /// <summary>
    /// Used only to fetch English text for logging when the UI culture differs.
    /// </summary>
    private static readonly CultureInfo m_EnglishCultureInfo = new CultureInfo("en-US");

    /// <summary>
    /// Backing field; code that must not trigger lazy creation reads this field directly.
    /// </summary>
    private static MELRADEXBase _cMELRADEX = null;

    private static ResourceManager m_TextResourceMgr = null;
    /// <summary>
    /// Becomes true after the first scan, even if nothing was found, so later calls return the
    /// cached result, possibly null, without scanning again.
    /// </summary>
    private static bool m_MsgInit = false;

    internal static MELRADEXBase cMELRADEX
    {
        get
        {
            // Reading this creates a default instance on first use, so any code that touches
            // cMELRADEX may construct one.
            if (_cMELRADEX == null)
            {
                // The version helpers report failures only through _cMELRADEX, which is still null
                // at this point, so here they fall back to their default strings without
                // reporting.
                _cMELRADEX = new MELRADEXBase("MELRADEX", MELRADEXBase.ProductIds.None, MELRADEX_ProductVersion(), MELRADEX_AssemblyFileVersion(), false, MELRADEXBase.MELRADEXProgramIds.Unknown);
            }
            return _cMELRADEX;
        }
        set
        {
            // Null is always accepted, which clears the instance, and so is the first non-null
            // value. Assigning the same instance changes nothing, and a different instance is
            // rejected and logged.
            if (value == null || _cMELRADEX == null)
            {
                _cMELRADEX = value;
            }
            else if (!ReferenceEquals(value, _cMELRADEX))
            {
                // Keeps the existing instance and logs both instance ids with a stack trace so
                // that the caller attempting the change can be traced.
                _cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("Attempt to change instance of MELRADEXBase from Instance={0} to {1} ignored. ", _cMELRADEX.InstanceId.ToString(), value.InstanceId.ToString()) + Environment.NewLine + MELRADEXBase.StackTrace(true, 1), true);
            }
        }
    }

    internal static bool IsMELRADEXCommonInitialized
    {
        // Reads the field directly, so it never triggers lazy creation. Error paths check it
        // before reporting through cMELRADEX.
        get { return (_cMELRADEX != null); }
    }

    /// <summary>
    /// ForceInit discards the cached manager and scans again. The suffix match ignores case, and
    /// the base name drops ".resources", so a resource named "X.spitext.resources" gives a manager
    /// for "X.spitext".
    /// </summary>
    internal static ResourceManager TextResourceMgr(bool ForceInit = false)
    {
        lock (m_LockTextResourceMgr)
        {
            if (m_MsgInit)
            {
                if (ForceInit)
                {
                    m_TextResourceMgr = null;
                }
                else
                {
                    return m_TextResourceMgr;
                }
            }
            m_MsgInit = true;
            if (m_TextResourceMgr == null)
            {
                // GetCallingAssembly gives the assembly of the method that called TextResourceMgr,
                // so the resource is looked for there.
                string[] resNames = Assembly.GetCallingAssembly().GetManifestResourceNames();
                foreach (string resName in resNames)
                {
                    if (resName.ToLower().EndsWith(".spitext.resources"))
                    {
                        m_TextResourceMgr = new ResourceManager(resName.Substring(0, resName.Length - ".resources".Length), Assembly.GetCallingAssembly());
                        break;
                    }
                }
            }
        }
        // Runs outside the lock. If no resource was found, messages are disabled. Otherwise one
        // lookup goes through MELRADEX_Msg, whose MissingManifestResourceException handler also
        // disables messages. That nested call finds m_MsgInit already true, so it gets the cached
        // manager back instead of recursing.
        if (m_TextResourceMgr == null)
        {
            MELRADEX_MsgEnabled = false;
        }
        else
        {
            MELRADEX_Msg("xlxll");
        }
        return m_TextResourceMgr;
    }

    internal static bool MELRADEX_MsgEnabled
    {
        get
        {
            // Each read checks TextResourceMgr, so a missing resource forces false even after the
            // setter has assigned true.
            if (TextResourceMgr() == null) m_MELRADEX_MsgEnabled = false;
            return m_MELRADEX_MsgEnabled;
        }

        set
        {
            m_MELRADEX_MsgEnabled = value;
        }
    }

    /// <summary>
    /// Returns the text for Key in the current UI culture, or "Undefined Msg: " plus Key when there
    /// is no manager, no entry or an error; it never returns null.
    /// </summary>
    internal static string MELRADEX_Msg(string Key)
    {
        string aMsg = null;

        try
        {
            ResourceManager rm = TextResourceMgr();
            if (rm != null)
            {
                aMsg = TextResourceMgr().GetString(Key);
            }

            //-- check if key not in resources
            if (aMsg == null)
            {
                aMsg = "Undefined Msg: " + Key;
            }
            else
            {
                //-- international support
                if (
                    (!CultureInfo.CurrentUICulture.Name.StartsWith("en-"))
                    &&
                    (_cMELRADEX != null && _cMELRADEX.cMELRADEXLog.LogIsActive)
                )
                {
                    // This English lookup only feeds the log; the localized aMsg is what the
                    // method returns.
                    string aMsgEn = rm.GetString(Key, m_EnglishCultureInfo);
                    if (aMsgEn != aMsg)
                    {
                        _cMELRADEX.cMELRADEXLog.InsertMsg("MELRADEX_Msg " + Key + "=" + aMsgEn.ToString(), true);
                    }
                }
            }
        }
        catch (MissingManifestResourceException err)
        {
            // The error is reported only if the shared instance already exists, and a missing
            // manifest resource also switches messages off for later calls.
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            MELRADEX_MsgEnabled = false;
            aMsg = "Undefined Msg: " + Key;
        }
        catch (Exception err)
        {
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            aMsg = "Undefined Msg: " + Key;
        }

        return aMsg;
    }

    /// <summary>
    /// Same as the key overload but looks the text up in the given culture; whether English text is
    /// also logged still depends on the current UI culture.
    /// </summary>
    internal static string MELRADEX_Msg(string Key, System.Globalization.CultureInfo CultureInfo)
    {
        string aMsg = null;

        try
        {
            ResourceManager rm = TextResourceMgr();
            if (rm != null)
            {
                aMsg = TextResourceMgr().GetString(Key, CultureInfo);
            }

            //-- check if key not in resources
            if (aMsg == null)
            {
                aMsg = "Undefined Msg: " + Key;
            }
            else
            {
                //-- international support
                if (
                    (!CultureInfo.CurrentUICulture.Name.StartsWith("en-"))
                    &&
                    (_cMELRADEX != null && _cMELRADEX.cMELRADEXLog.LogIsActive)
                )
                {
                    string aMsgEn = rm.GetString(Key, m_EnglishCultureInfo);
                    if (aMsgEn != aMsg)
                    {
                        _cMELRADEX.cMELRADEXLog.InsertMsg("MELRADEX_Msg " + Key + "=" + aMsgEn.ToString(), true);
                    }
                }
            }
        }
        catch (MissingManifestResourceException err)
        {
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            MELRADEX_MsgEnabled = false;
            aMsg = "Undefined Msg: " + Key;
        }
        catch (Exception err)
        {
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            aMsg = "Undefined Msg: " + Key;
        }

        return aMsg;
    }

    /// <summary>
    /// Looks up the message whose key is MsgNumber as a string and merges Inserts into it. aMsgEn
    /// is filled only when the UI culture is not English and logging is active, and the finally
    /// block writes it to the log.
    /// </summary>
    internal static string MELRADEX_Msg(int MsgNumber, params string[] Inserts)
    {
        string aMsgEn = "";
        string aMsg = null;
        try
        {
            ResourceManager rm = TextResourceMgr();
            if (rm != null)
            {
                aMsg = TextResourceMgr().GetString(MsgNumber.ToString());
            }

            //-- check if key not in resources
            if (aMsg == null)
            {
                aMsg = "Undefined Msg: " + MsgNumber.ToString();
            }
            else
            {
                //-- international support
                if (
                    (!CultureInfo.CurrentUICulture.Name.StartsWith("en-"))
                    &&
                    (_cMELRADEX != null && _cMELRADEX.cMELRADEXLog.LogIsActive)
                )
                {
                    aMsgEn = rm.GetString(MsgNumber.ToString(), m_EnglishCultureInfo);
                }
            }

            // A message containing '{' is formatted positionally. Otherwise the inserts are
            // appended after spaces, so "Files copied" with inserts "5" and "ok" becomes "Files
            // copied 5 ok".
            if (Inserts.Length > 0)
            {
                if (aMsg.IndexOf('{') >= 0)
                {
                    aMsg = string.Format(aMsg, Inserts);
                    if (!string.IsNullOrWhiteSpace(aMsgEn))
                    {
                        aMsgEn = string.Format(aMsgEn, Inserts);
                    }
                }
                else
                {
                    aMsg += (" " + string.Join(" ", Inserts));
                    if (!string.IsNullOrWhiteSpace(aMsgEn))
                    {
                        aMsgEn += (" " + string.Join(" ", Inserts));
                    }
                }
            }
        }
        catch (System.FormatException)
        {
            // Fallback when string.Format rejects the pattern: each "{i}" is replaced by plain
            // text, and inserts without a matching placeholder are appended. Example: "{0} of {2}"
            // with inserts "a" and "b" fails to format; "{0}" becomes "a", "{1}" is absent so " b"
            // is appended, giving "a of {2} b".
            int i = 0;
            string aInsert = "";
            string aInsertEn = "";
            string aMsgTemp = null;
            foreach (string aStr in Inserts)
            {
                aMsgTemp = aMsg.Replace("{" + i.ToString() + "}", aStr);
                if (aMsgTemp == aMsg)
                {
                    aInsert += " " + aStr;
                }
                else
                {
                    aMsg = aMsgTemp;
                }

                if (!string.IsNullOrWhiteSpace(aMsgEn))
                {
                    aMsgTemp = aMsgEn.Replace("{" + i.ToString() + "}", aStr);
                    if (aMsgTemp == aMsgEn)
                    {
                        aInsertEn += " " + aStr;
                    }
                    else
                    {
                        aMsgEn = aMsgTemp;
                    }
                }
                i++;
            }
            aMsg += aInsert;
            if (!string.IsNullOrWhiteSpace(aMsgEn))
            {
                aMsgEn += aInsertEn;
            }
        }
        catch (MissingManifestResourceException err)
        {
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            MELRADEX_MsgEnabled = false;
            aMsg = "Undefined Msg: " + MsgNumber.ToString();
        }
        catch (Exception err)
        {
            if (IsMELRADEXCommonInitialized) MELRADEX_AssertErrAttach(err);
            aMsg = "Undefined Msg: " + MsgNumber.ToString();
        }
        finally
        {
            // Runs on every exit path, so the English text reaches the log even when formatting
            // fell back or failed.
            if (!string.IsNullOrWhiteSpace(aMsgEn) && _cMELRADEX != null && _cMELRADEX.cMELRADEXLog.LogIsActive)
            {
                _cMELRADEX.cMELRADEXLog.InsertMsg(aMsgEn, true);
            }
        }

        return aMsg;
    }

    internal static bool MELRADEX_MsgToken(ulong Token, bool RaiseError = true)
    {
        // Reads the public key token of the assembly containing this code.
        byte[] aBytes = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
        ulong lToken = 0;
        for (int i = 0; i <= 7 && i < aBytes.Length; i++)
        {
            // Folds the 8-byte public key token, big-endian, into one ulong to compare with Token.
            // An unsigned assembly has no token bytes, and never matches.
            lToken = ((lToken) << 8) | aBytes[i];
        }
        // A token shorter than 8 bytes always fails, and only the first 8 bytes are folded. A
        // mismatch throws when RaiseError is true and returns false otherwise.
        if (aBytes.Length < 8 || lToken != Token)
        {
            if (RaiseError)
            {
                throw new ApplicationException("Assembly has invalid signature. ");
            }
            return false;
        }
        return true;
    }

    internal static string MELRADEX_ProductVersion()
    {
        try
        {
            // Reads the product version from the file of the assembly that called this method; any
            // failure returns "(Unknown)" and is reported only if the shared instance exists.
            return FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).ProductVersion;
        }
        catch (Exception aErr)
        {
            if (_cMELRADEX != null)
            {
                _cMELRADEX.MELRADEX_ErrAttach(0, "", false, -1, false, MELRADEXBase.EventSeverity.Event_None, MELRADEXBase.EventCategory.None, aErr);
            }
            return "(Unknown)";
        }
    }

    internal static string MELRADEX_AssemblyFileVersion()
    {
        try
        {
            // Reads the file version of this code's own assembly and returns an empty string on
            // failure.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        catch (Exception aErr)
        {
            if (_cMELRADEX != null) _cMELRADEX.MELRADEX_ErrAttach(0, "", false, -1, false, MELRADEXBase.EventSeverity.Event_None, MELRADEXBase.EventCategory.None, aErr);
            return "";
        }
    }

    internal static MELRADEXException MELRADEX_AssertErrAttach(Exception Exception, string Desc = "", string Suffix = "")
    {
        // Goes through cMELRADEX, which creates a default instance if none exists. Error severity
        // or higher flushes every thread's buffered log lines so the error reaches disk.
        cMELRADEX.MELRADEX_ErrAttach(0, Desc, false, -1, false, MELRADEXBase.EventSeverity.Event_None, MELRADEXBase.EventCategory.None, Exception, Suffix);
        // Reads the exception record from MELRADEX_ThreadException right after the attach and
        // returns it to the caller.
        MELRADEXException err = cMELRADEX.MELRADEX_ThreadException;
        if (err.EventSeverity >= MELRADEXBase.EventSeverity.Event_Error)
        {
            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.FlushBufferedLinesAllThreads();
        }
        return err;
    }

    /// <summary>
    /// Cached application path, filled on the first read that finds it blank.
    /// </summary>
    private static string _AppPath;

    ///  <summary>
    /// Returns the path of the application.
    ///  </summary>
    ///  <returns></returns>
    public static string AppPath
    {
        get
        {
            // A null or whitespace value triggers the lookup again on each read until a non-blank
            // path is cached.
            if (string.IsNullOrWhiteSpace(_AppPath))
            {
                _AppPath = cMELRADEX.MELRADEX_GetAppPath();

                // In debug mode the looked-up path is replaced by a fixed development folder
                // chosen by product id group. Ids not listed are replaced only when the current
                // directory name contains one specific folder name; otherwise the looked-up path
                // stays.
                if (cMELRADEX.DebugMode)
                {
                    switch (cMELRADEX.MELRADEX_ProductId)
                    {
                        case MELRADEXBase.ProductIds.SureSync8:
                        case MELRADEXBase.ProductIds.SyncLockStatus8:
                        case MELRADEXBase.ProductIds.MELRADEXComService8:
                        case MELRADEXBase.ProductIds.MigratePro8:
                        case MELRADEXBase.ProductIds.SQLProtect8:
                        case MELRADEXBase.ProductIds.SyncEndpoint8:
                            _AppPath = @"c:\Vault\SureSync 8\Release\";

                            break;
                        case MELRADEXBase.ProductIds.SureSync9:
                        case MELRADEXBase.ProductIds.SyncLockStatus9:
                        case MELRADEXBase.ProductIds.MELRADEXComService9:

                        case MELRADEXBase.ProductIds.SQLProtect9:
                        case MELRADEXBase.ProductIds.SyncEndpoint9:
                            _AppPath = @"c:\Vault2\SureSync 9\Release\";

                            break;
                        case MELRADEXBase.ProductIds.MFTServer:
                        case MELRADEXBase.ProductIds.MFTClient:
                        case MELRADEXBase.ProductIds.MFTHub:
                            _AppPath = @"c:\Vault2\MFT\Release\";

                            break;
                        case MELRADEXBase.ProductIds.MELRADEXSyncWeb:
                            _AppPath = @"c:\Vault2\Web\Release\";

                            break;
                        default:
                            if (Directory.GetCurrentDirectory().Contains("SureSync 9"))
                            {
                                _AppPath = @"c:\Vault2\SureSync 9\Release\";
                            }
                            break;
                    }
                }
            }
            return _AppPath;
        }
    }
}
