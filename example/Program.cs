using System;
using System.IO;
using LandaRia;

/// <summary>
/// Does the host program's part: makes its own base instance and log, then uses each job once.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        //-- 5. the program's own base instance; a later different one is refused
        MELRADEXBaseSource.cMELRADEX = new MELRADEXBase("Example", MELRADEXBase.ProductIds.None, MELRADEXBaseSource.MELRADEX_ProductVersion(), MELRADEXBaseSource.MELRADEX_AssemblyFileVersion(), false, MELRADEXBase.MELRADEXProgramIds.Unknown);
        MELRADEXBase aBase = MELRADEXBaseSource.cMELRADEX;

        //-- 4. a log beside the program
        string aLogPath = Path.Combine(MELRADEXBaseSource.AppPath, "example.log");
        aBase.cMELRADEXLog.LogOpen(aLogPath);
        MELRADEXBaseSource.cMELRADEX = new MELRADEXBase("Second", MELRADEXBase.ProductIds.None, "", "", false, MELRADEXBase.MELRADEXProgramIds.Unknown);
        Console.WriteLine("5. base instance kept: {0}", ReferenceEquals(aBase, MELRADEXBaseSource.cMELRADEX));

        //-- 1. numbers
        Console.WriteLine("1. Val(\"42.7 miles\")={0}, Val(\"&HFF\")={1}, IsNumeric(\"$2,500\")={2}, IsNumeric(\"7up\")={3}", NumericHelper.Val("42.7 miles"), NumericHelper.Val("&HFF"), NumericHelper.IsNumeric("$2,500"), NumericHelper.IsNumeric("7up"));

        //-- 2. priority order
        PriorityQueue<string> aQueue = new PriorityQueue<string>(new[] { "pear", "apple", "fig" });
        Console.WriteLine("2. {0}, {1}, {2}", aQueue.Dequeue(), aQueue.Dequeue(), aQueue.Dequeue());

        //-- 3. pooled buffers
        byte[] aBuffer = BufferManager.GetBuffer(70000);
        byte[] aPooled = aBuffer;
        BufferManager.ReleaseBuffer(ref aBuffer);
        Console.WriteLine("3. buffer of {0} bytes handed back: {1}", aPooled.Length, ReferenceEquals(aPooled, BufferManager.GetBuffer(70000)));

        //-- 6. messages
        Console.WriteLine("6. {0} / {1}", MELRADEXBaseSource.MELRADEX_Msg(1, "12", "photos"), MELRADEXBaseSource.MELRADEX_Msg(2, "4", "9"));

        //-- 7. an error, which flushes the held log lines
        MELRADEXException aErr = MELRADEXBaseSource.MELRADEX_AssertErrAttach(new FileNotFoundException("photo.jpg not found"), "Copy failed");
        Console.WriteLine("7. {0}: {1} ({2})", aErr.EventSeverity, aErr.Message, aErr.InnerException.Message);

        //-- 8. folder and versions
        Console.WriteLine("8. AppPath={0}, ProductVersion={1}, FileVersion={2}", MELRADEXBaseSource.AppPath, MELRADEXBaseSource.MELRADEX_ProductVersion(), MELRADEXBaseSource.MELRADEX_AssemblyFileVersion());

        //-- 9. the signature check refuses this unsigned build
        Console.WriteLine("9. signature accepted: {0}", MELRADEXBaseSource.MELRADEX_MsgToken(0x0123456789ABCDEF, false));

        aBase.cMELRADEXLog.LogClose();
        Console.WriteLine("4. {0} holds:", aLogPath);
        Console.Write(File.ReadAllText(aLogPath));
    }
}
