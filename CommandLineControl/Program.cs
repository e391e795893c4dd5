/*
 * Drives test equipment from the command line. Main reads a side (tx or rx) and a command name,
 * converts the following arguments to integers in the base that command expects, and hands them to
 * ExecuteCommand. ExecuteCommand first runs SL8800_Init, which checks the attached devices through
 * the native pertx library and creates the shared static TE_core, then runs the chosen command
 * against it. Register reads and writes go through the Salzburg I2C helpers, wrapped between
 * StopSalzbrugFW(true) and StopSalzbrugFW(false) so that a configuration bit is set for the
 * duration of the access. The process exit code is 0 on success and -1 on any reported failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using eARCBasic;
using eARCBasic.Interfaces;

namespace CommandLineControl
{
    class Program
    {
        /// <summary>
        /// Side chosen by the first argument; None remains when that argument is missing or is
        /// neither tx nor rx, and Main then prints the help text and stops.
        /// </summary>
        private enum CtrlSide
        {
            None,
            Tx,
            Rx
        };

        /// <summary>
        /// Command chosen by the second argument (REGR, REGW, CONN, TRIG); None makes Main exit
        /// with -1 before any hardware is touched.
        /// </summary>
        private enum CmdTypes
        {
            None,
            RegRead,
            RegWrite,
            Connect,
            TriggerOut
        };

        /// <summary>
        /// Base in which Main parses the command's numeric arguments; STRING and NA collect
        /// nothing, leaving the parameter list empty.
        /// </summary>
        private enum ParamTypes
        {
            NA,
            HEX,
            DEC,
            STRING
        };

        /// <summary>
        /// Shared handle to the test equipment, null until SL8800_Init creates it; the Salzburg
        /// helpers and StopSalzbrugFW check it for null before use.
        /// </summary>
        private static eARCTE_core TE_core = null;

        /// <summary>
        /// Native entry point that writes a device name back into the ref string; SL8800_Init
        /// treats an empty result as no device at that index.
        /// </summary>
        [DllImport("pertx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int pertXGetDeviceName(int index, ref string name);
        [DllImport("pertx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int pertXGetDeviceHandle(string DevName);
        /// <summary>
        /// Reads a register through a handle obtained from pertXGetDeviceHandle; SL8800_Init uses
        /// it to compare two boards.
        /// </summary>
        [DllImport("pertx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int pertXwRegReadSD(int handle, int addr, ref int data);

        /// <summary>
        /// Parses decimal text; on any conversion failure it prints a message and returns 0, so a
        /// literal 0 and bad input give the same result.
        /// </summary>
        private int GetArgInt(string inTxt)
        {
            Int32 retValue;
            try
            {
                retValue = Convert.ToInt32(inTxt, 10);
            }
            catch (Exception e)
            {
                Console.WriteLine("Wrong argument", inTxt);
                retValue = 0;
            }
            return retValue;
        }

        /// <summary>
        /// Parses hexadecimal text into retData and reports success; on failure retData stays 0 and
        /// the result is false.
        /// </summary>
        private bool GetArgHex(string inTxt, out int retData)
        {
            retData = 0;
            bool retValue = true;
            try
            {
                retData = Convert.ToInt32(inTxt, 16);
            }
            catch (Exception e)
            {
                Console.WriteLine("Wrong argument \"{0}\"", inTxt);
                retValue = false;
            }
            return retValue;
        }

        private static void PrintHelpStrings()
        {
            Console.WriteLine("CommandLineControl Usage: [side] [cmd] [...]");
            Console.WriteLine("    [side] :");
            Console.WriteLine("      tx   - transmitter side");
            Console.WriteLine("      rx   - receiver side");
            Console.WriteLine("    [cmd] :");
            Console.WriteLine("      conn - establish connection");
            Console.WriteLine("           - [0] FPGA_mode   : 1(default)-yes, 0-no");
            Console.WriteLine("           - [1] Test_Period : 2(default)-10 seconds");
        }

        /// <summary>
        /// The returned value is the process exit code: -1 for argument errors, otherwise whatever
        /// ExecuteCommand returns.
        /// </summary>
        static int Main(string[] args)
        {
            // parse args
            CtrlSide sideToCtrl = CtrlSide.None;
            if (args.Length >= 1)
            {
                // Comparison goes through ToUpper, so Tx, tX and TX all select the transmitter.
                if (args[0].ToUpper().Equals("TX"))
                    sideToCtrl = CtrlSide.Tx;
                else if (args[0].ToUpper().Equals("RX"))
                    sideToCtrl = CtrlSide.Rx;
            }
            if (sideToCtrl == CtrlSide.None)
            {
                Console.WriteLine("Error : Wrong indicated side \"{0}\"\n",(args.Length >= 1)? args[0] : "");
                PrintHelpStrings();
                return -1;
            }

            CmdTypes cmdToRun = CmdTypes.None;
            int paramLenExp = 0;
            ParamTypes paramTypExp = ParamTypes.NA;
            // Each command fixes how many arguments follow it and their base: REGR takes two hex
            // values (device id, offset), REGW three (device id, offset, value), CONN up to two
            // decimal values, TRIG one decimal value.
            if (args.Length >= 2)
            {
                if (args[1].ToUpper().Equals("REGR"))
                {
                    paramLenExp = 2;
                    paramTypExp = ParamTypes.HEX;
                    cmdToRun = CmdTypes.RegRead;
                }
                else if (args[1].ToUpper().Equals("REGW"))
                {
                    paramLenExp = 3;
                    paramTypExp = ParamTypes.HEX;
                    cmdToRun = CmdTypes.RegWrite;
                }
                else if (args[1].ToUpper().Equals("CONN"))
                {
                    paramLenExp = 2;
                    paramTypExp = ParamTypes.DEC;
                    cmdToRun = CmdTypes.Connect;
                }
                else if (args[1].ToUpper().Equals("TRIG"))
                {
                    paramLenExp = 1;
                    paramTypExp = ParamTypes.DEC;
                    cmdToRun = CmdTypes.TriggerOut;
                }
            }

            if (cmdToRun == CmdTypes.None)
            {
                Console.WriteLine("Error : Wrong indicated command {0}", (args.Length >= 2) ? args[1] : "");
                return -1;
            }

            List<int> paramList = new List<int>();
            switch (paramTypExp)
            {
                case ParamTypes.HEX:
                    // Takes at most paramLenExp values starting at args[2]; extra arguments are
                    // ignored and missing ones leave the list shorter, which ExecuteCommand checks
                    // per command. For example, "rx regr 50 10" yields [0x50, 0x10].
                    for (int i = 2; i < (paramLenExp + 2) && i < args.Length; i++)
                    {
                        string tempString = args[i].ToUpper();
                        if (tempString.IndexOf("0X") == 0)
                            tempString.Remove(0, 2);
                        // Convert.ToInt32 with base 16 accepts an optional 0X prefix itself; text
                        // that is not valid hex throws, and nothing here catches it.
                        paramList.Add(Convert.ToInt32(tempString, 16));
                    }
                    break;

                case ParamTypes.DEC:
                    for (int i = 2; i < (paramLenExp + 2) && i < args.Length; i++)
                    {
                        string tempString = args[i].ToUpper();
                        // Bad decimal text also throws here, ending the program with an unhandled
                        // exception rather than returning -1.
                        paramList.Add(Convert.ToInt32(tempString, 10));
                    }
                    break;

                case ParamTypes.STRING:
                    break;
            }

            // The list is passed by ref so ExecuteCommand can append CONN defaults to it.
            return ExecuteCommand(sideToCtrl, cmdToRun, ref paramList, paramLenExp);
        }

        /// <summary>
        /// Initialises the equipment, switches it into command-line mode, then runs one command;
        /// returns 0 on success and -1 when init fails, parameters are missing or the command
        /// reports failure.
        /// </summary>
        private static int ExecuteCommand(CtrlSide sideToCtrl, CmdTypes cmdToRun, ref List<int> paramList, int paramLenExp)
        {
            // Init runs before the parameter count is checked, so a command with missing arguments
            // still opens the hardware first.
            if (SL8800_Init(sideToCtrl) == false)
            {
                Console.WriteLine("Error : Failed to init Test Equipment!");
                return -1;
            }

            TE_core.EnterCommandLineMode(true);

            // Starts at -1 so that any path that doesn't explicitly succeed reports failure.
            int retVal = -1;
            switch (cmdToRun)
            {
                case CmdTypes.RegRead:
                    if (paramList.Count != paramLenExp)
                    {
                        Console.WriteLine("Error : Failed to collect all parameters!");
                        return -1;
                    }
                    // The bit set by StopSalzbrugFW(true) is cleared again right after the read,
                    // whether or not the read succeeded.
                    StopSalzbrugFW(true);
                    retVal = SalzburgRegRead(paramList[0], paramList[1]);
                    StopSalzbrugFW(false);
                    if (retVal != -1)
                    {
                        Console.WriteLine("Salzburg i2c read back value = 0x{0:x2}", retVal);
                    }
                    break;

                case CmdTypes.RegWrite:
                    if (paramList.Count != paramLenExp)
                    {
                        Console.WriteLine("Error : Failed to collect all parameters!");
                        return -1;
                    }
                    StopSalzbrugFW(true);
                    // The value is cast to byte, keeping only its low 8 bits: 0x1FF is written as
                    // 0xFF.
                    if (SalzburgRegWrite(paramList[0], paramList[1], (byte)paramList[2]))
                    {
                        Console.WriteLine("Salzburg i2c write succeed!");
                        // The read-back is only printed; retVal is set to 0 afterwards, so a
                        // failed read-back does not change the exit code of a successful write.
                        retVal = SalzburgRegRead(paramList[0], paramList[1]);
                        if (retVal != -1)
                        {
                            Console.WriteLine(" - Read back value = 0x{0:x2}", retVal);
                        }
                        retVal = 0;
                    }
                    // Runs on both the success and failure paths of the write, so the bit is
                    // always cleared before returning.
                    StopSalzbrugFW(false);
                    break;

                case CmdTypes.Connect:
                    // Missing CONN arguments are filled in order: FPGA mode defaults to 1 and test
                    // period to 2, matching the help text.
                    if (paramList.Count < 1)
                        paramList.Add(1);
                    if (paramList.Count < 2)
                        paramList.Add(2);
                    if (sideToCtrl == CtrlSide.Tx)
                    {
                        TE_core.Reset();
                        ConnectionTimingConfigsTx connectConfig = new ConnectionTimingConfigsTx();

                        // A first argument of 0 sets audio-check-only; any other value leaves it
                        // false.
                        connectConfig.audio_check_only = (paramList[0] == 0) ? true : false;
                        int cdfTestPeriod = paramList[1];
                        // The period is clamped to 2..10 and multiplied by 1000: an argument of 15
                        // becomes 10 and then 10000, an argument of 0 becomes 2 and then 2000.
                        cdfTestPeriod = (cdfTestPeriod < 2)? 2: ((cdfTestPeriod > 10)? 10 : cdfTestPeriod);
                        connectConfig.cdf_test_period = (uint)(cdfTestPeriod * 1000);
                        connectConfig.read_caps_in_conn = true;
                        if (TE_core.Establish_Connection_to_eARC_RX_Procedure(connectConfig, false) == false)
                            Console.WriteLine("Failed to connect to Rx DUT.");
                        else
                        {
                            Console.WriteLine("Succeed to connect to Rx DUT.");
                            retVal = 0;
                        }
                    }
                    else if (sideToCtrl == CtrlSide.Rx)
                    {
                        TE_core.Reset();
                        // The Rx path configures capabilities before connecting; the Tx path
                        // instead sets read_caps_in_conn so capabilities are read during the
                        // connection.
                        TE_core.ConfigureCapabilities(7, 8);
                        ConnectionTimingConfigsRx connectConfig = new ConnectionTimingConfigsRx();

                        connectConfig.audio_check_only = (paramList[0] == 0) ? true : false;
                        int cdfTestPeriod = paramList[1];
                        cdfTestPeriod = (cdfTestPeriod < 2) ? 2 : ((cdfTestPeriod > 10) ? 10 : cdfTestPeriod);
                        connectConfig.cdf_test_period = (uint)(cdfTestPeriod * 1000);
                        if (TE_core.Establish_Connection_to_eARC_TX_Procedure(connectConfig, false, 1) == false)
                            Console.WriteLine("Failed to connect to Tx DUT.");
                        else
                        {
                            Console.WriteLine("Succeed to connect to Tx DUT.");
                            retVal = 0;
                        }
                    }
                    break;

                case CmdTypes.TriggerOut:
                    if (paramList.Count != paramLenExp)
                    {
                        Console.WriteLine("Error : Failed to collect all parameters!");
                        return -1;
                    }
                    // Any nonzero argument turns the trigger output on; 0 turns it off.
                    TE_core.SetTriggerOut((paramList[0] == 0)? false: true);
                    retVal = 0;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Reads one byte over I2C; success is judged only by elapsed time, and a call taking more
        /// than 2000 ms of TickCount is reported as failed with -1. Device id and offset are
        /// truncated to bytes.
        /// </summary>
        private static int SalzburgRegRead(int devId, int offset)
        {
            if (TE_core == null)
            {
                Console.WriteLine("Need to init board first!");
                return -1;
            }

            byte value = 0;
            int startTime = System.Environment.TickCount;
            TE_core.FXintf.SalzburgI2cRead((byte)devId, (byte)offset, out value);
            if (System.Environment.TickCount - startTime > 2000)
            {
                Console.WriteLine("startTime = {0}, TickCount = {1}", startTime, System.Environment.TickCount);
                Console.WriteLine("5: Salzburg i2c read failed! make sure board FW is stopped!");
                return -1;
            }
            return (int)value;
        }

        /// <summary>
        /// Same timing rule as SalzburgRegRead but with a 500 ms limit; returns false if the write
        /// took longer or no equipment is initialised.
        /// </summary>
        private static bool SalzburgRegWrite(int devId, int offset, byte value)
        {
            if (TE_core == null)
            {
                Console.WriteLine("Need to init board first!");
                return false;
            }

            int startTime = System.Environment.TickCount;
            TE_core.FXintf.SalzburgI2cWrite((byte)devId, (byte)offset, value);
            if (System.Environment.TickCount - startTime > 500)
            {
                Console.WriteLine("Salzburg i2c write failed! make sure board FW is stopped!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets (en true) or clears (en false) bit 0 of the register at 34137 with a
        /// read-modify-write that leaves the other bits unchanged, then waits 50 ms before the
        /// caller proceeds.
        /// </summary>
        private static void StopSalzbrugFW(bool en)
        {
            if (TE_core == null)
            {
                Console.WriteLine("Salzburg i2c write failed! make sure board FW is stopped!");
                return;
            }

            uint appCfgData = TE_core.FXintf.wregRead(34137);
            if (en == true)
                appCfgData = appCfgData | 0x01;
            else
                appCfgData = appCfgData & 0xFFFFFFFE;
            TE_core.FXintf.wregWrite(34137, appCfgData);
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Checks the attached boards through pertx, then creates TE_core and runs its two-stage
        /// init; returns false at the first failing step, and if eARCTE_init fails TE_core is
        /// already assigned but not initialised.
        /// </summary>
        private static bool SL8800_Init(CtrlSide sideToCtrl)
        {
            // A 256-character buffer is passed by ref for the native call to fill with the name of
            // device index 0.
            string devString1 = new string('\0', 256);
            pertXGetDeviceName(0, ref devString1);
            if (devString1 == "")
            {
                Console.WriteLine("No SL-870 Device found!");
                return false;
            }
            string devString2 = new string('\0', 256);
            pertXGetDeviceName(1, ref devString2);
            int readValue1 = 0;
            int readValue2 = 0;
            // With two devices present, the register at 0x8800 is read from both and the values
            // must match; with only one, it is read but not compared.
            if (devString1 != "" && devString2 != "")
            {
                pertXwRegReadSD(pertXGetDeviceHandle(devString1), 0x8800, ref readValue1);
                pertXwRegReadSD(pertXGetDeviceHandle(devString2), 0x8800, ref readValue2);
                if (readValue1 != readValue2)
                {
                    Console.WriteLine("USB EEPROM is not same for Two boards!");
                    return false;
                }
            }
            else
            {
                pertXwRegReadSD(pertXGetDeviceHandle(devString1), 0x8800, ref readValue1);
            }

            TE_core = new eARCTE_core();
            string comStr = "Log__";
            // Tx maps to "source" and Rx to "sink"; logging uses the given prefix and
            // CmdLineRun.txt, and any nonzero result counts as failure.
            if (TE_core.eARCTE_init((sideToCtrl == CtrlSide.Tx) ? "source" : "sink", null, null, comStr, "CmdLineRun.txt", null) != 0)
            {
                Console.WriteLine("Error : Failed to init Test Equipment!");
                return false;
            }

            // After configuration, init must also return 0; a nonzero code is printed with the
            // error.
            TE_core.TE_configure(1);
            uint retVal = TE_core.init("");
            if (retVal != 0)
            {
                Console.WriteLine("Error : Failed to init Test Equipment, error = {0}!", retVal);
                return false;
            }

            return true;
        }
    }
}
