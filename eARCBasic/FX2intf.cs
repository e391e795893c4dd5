/*
 * Drives a test device's registers through a native library and builds several bus helpers on top
 * of that access. Every access goes through the current handle g_DevHandle, either via
 * wregRead/wregWrite or a direct native call. The DDC master is run as a sequence: write the slave
 * address to 0x801, clear the FIFO, issue a command word to 0x804, poll status at 0x805, then
 * check the count at 0x808 and pop bytes from 0x807. AHB access adds fixed offsets to ahb_sel and
 * caches the next sequential address, and the byte-array helpers read, write, swap and compare
 * memory on top of it. A bit-banged I2C drives the low two bits of one register, and the
 * HDCP-named helpers reuse the DDC bursts at slave 0x74 with fixed offsets and lengths. Log and
 * result text go to the eARCTE_core given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace eARCBasic
{
    public class FX2intf
    {

        /// <summary>
        /// Selects a native I2C path before a software burst; SalzburgI2cRead and SalzburgI2cWrite
        /// pass 0 and BaseBoardEdidRead passes 1.
        /// </summary>
        [DllImport("pertx", EntryPoint = "pertXI2cPathSelect", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXI2cPathSelect(int pathId);

        //define global variables
        private const uint axiWBase = 256;   // 0x100
        private const uint axiRBase = 272;   // 0x110
        private const uint wregBase = 288;   // 0x120
        /// <summary>
        /// Offsets added to ahb_sel to reach the AHB window's registers: 1 is the read address, 2
        /// the read data, 3 the write address, and 4, 5 and 6 the 32-, 16- and 8-bit write data.
        /// </summary>
        private int HRADDR = 0x1;
        private int HRDATA = 0x2;
        private int HWADDR = 0x3;
        private int HWDATA32 = 0x4;
        private int HWDATA16 = 0x5;
        private int HWDATA8 = 0x6;
        //DllImport Define

        [DllImport("pertx", EntryPoint = "pertXGetDeviceHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXGetDeviceHandle(string DevName);

        [DllImport("pertx", EntryPoint = "pertXCloseDev", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXCloseDev(int handle);

        [DllImport("pertx", EntryPoint = "pertXwRegReadSD", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXwRegReadSD(int handle, int addr, ref int data);

        [DllImport("pertx", EntryPoint = "pertXwRegWriteSD", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXwRegWriteSD(int handle, int addr, int data);

        [DllImport("pertx", EntryPoint = "pertXGetDeviceName", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXGetDeviceName(int index, ref string name);

        [DllImport("pertx", EntryPoint = "pertXIntReadSD", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXIntReadSD(int handle, ref int main_vec, ref int sub_vec);

        [DllImport("pertx", EntryPoint = "pertXDdc_write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdc_write(int handle, int dev_addr, int reg_offset, int data);

        [DllImport("pertx", EntryPoint = "pertXDdc_read", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdc_read(int handle, int dev_addr, int reg_offset);

        // I2C hard macro related functions
        [DllImport("pertx", EntryPoint = "pertXDdcHw_read", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdcHw_read(int handle, int dev_addr, int reg_offset);

        [DllImport("pertx", EntryPoint = "pertXDdcHw_write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdcHw_write(int handle, int dev_addr, int reg_offset, int data);

        // I2C soft macro related function
        [DllImport("pertx", EntryPoint = "pertXDdcSw_WriteBurst", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdcSw_WriteBurst(int handle, int dev_addr, int reg_offset, byte[] data, int count);

        [DllImport("pertx", EntryPoint = "pertXDdcSw_ReadBurst", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdcSw_ReadBurst(int handle, int dev_addr, int reg_offset, byte[] data, int count);
        [DllImport("pertx", EntryPoint = "pertXDdcSw_ReadBurst_segment", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pertXDdcSw_ReadBurst_segment(int handle, int dev_addr, int segment_ptr, int reg_offset, byte[] data, int count);

        //HDCP DLL function
        [DllImport("pertx", EntryPoint = "HDCPAuthentication", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HDCPAuthentication(ulong Km, ulong REPEATER, ulong An, ref ulong Ks, ref ulong R0, ref ulong M0);

        //SHA1 Code DLL function

        [DllImport("pertx", EntryPoint = "sha1caculate", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sha1caculate(byte[] message_array, uint length, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] result);

        //數據定義
        private int g_DevHandle = 0;
        /// <summary>
        /// Holds the second device's handle for SwitchOtherDevice; g_DevBuff keeps the primary
        /// handle while the second one is current.
        /// </summary>
        private int g_Dev2Handle = 0;
        private int g_DevBuff = 0;
        /// <summary>
        /// Starts as 256 NUL characters because the constructor passes it by ref to the native name
        /// lookup.
        /// </summary>
        private string g_DeviceName = new string('\0', 256);
        private string g_Device2Name = new string('\0', 256);
        private string g_DeviceNameBuf = new string('\0', 256);

        //AHB controller Info
        private long _stime;
        private long _etime;

        public enum I2cErrCode
        {
            Ready = 0,
            Done = 1,
            Running = 2,
            Stop = 3,
            Stuck = 4,
            DevNak = 5,
            DataNak = 6
        }

        public I2cErrCode errCode;

        /// <summary>
        /// Microsecond timestamp set by start_timer and print_timeUs and used as the start point by
        /// get_timeUs_diff and waitUs.
        /// </summary>
        public long stime
        {
            get { return _stime; }
            set { _stime = value; }
        }
        /// <summary>
        /// Microsecond timestamp set on every get_timeUs_diff call, so it holds the end point of
        /// the latest measurement.
        /// </summary>
        public long etime
        {
            get { return _etime; }
            set { _etime = value; }
        }


        //HDCP2.X TEST CLASS
        private eARCTE_core g_hdcp2xTE_core;
        /// <summary>
        /// Once true, the DDC helpers skip writing the slave address to 0x801; no method here sets
        /// it back to false, so 0x801 keeps the first dev_addr written for the life of the object.
        /// </summary>
        private bool g_DevAddrWritten;
        /// <summary>
        /// Cached image of register 0x806 with bits 8 to 10 cleared, refreshed by SetDeviceName;
        /// bit 9 is set while FIFO bytes are popped and cleared again afterwards, in the cache
        /// only.
        /// </summary>
        private uint reg806Val;
        /// <summary>
        /// Next address that a sequential AHB write is expected to use; an AHB write at exactly
        /// this address skips rewriting the write address register.
        /// </summary>
        private uint g_ahb_Waddr;
        /// <summary>
        /// Next address that a sequential AHB read is expected to use; it is kept apart from the
        /// write cache, and AHBReadByte resets it to 0.
        /// </summary>
        private uint g_ahb_Raddr;

        //FX2INTF constructor
        public FX2intf(eARCTE_core pParent)
        {
            uint version;
            uint type;
            g_hdcp2xTE_core = pParent;
            g_DevAddrWritten = false;
            reg806Val = 0;
            g_ahb_Waddr = 0;
            g_ahb_Raddr = 0;
            try
            {
                //デバイスの存在確認
                type = (version = 0) >> 8;
                version &= 255;
                g_hdcp2xTE_core.print_log(string.Format("PERT6 type({0}) version({1}) OK", type, version) + Environment.NewLine);

                //HDMI PERT6対応のintfと認識したデバイス名を取得
                getDeviceName(0, ref g_DeviceName);
            }
            catch
            {
                // On any exception the constructor logs, calls release on the parent, and then
                // calls Thread.Abort on the calling thread.
                g_hdcp2xTE_core.print_log("Error: Can't access PERT6" + Environment.NewLine);
                g_hdcp2xTE_core.release();
                System.Threading.Thread.CurrentThread.Abort();
            }
        }

        public uint SetDeviceName(string name)
        {
            g_DeviceName = name;
            // 0x806 is read through the handle that is open before the switch, or through handle 0
            // on the first call, because the old handle is closed only after this read.
            reg806Val = wregRead(0x806) & 0xFFFFF8FF;
            if (g_DevHandle != 0)
            {
                // The previous handle is closed before the new one is opened. The method returns 0
                // whatever the native open call returns.
                pertXCloseDev(g_DevHandle);
                g_DevHandle = 0;
            }
            g_DevHandle = pertXGetDeviceHandle(name);
            return 0;
        }

        public uint SetDevice2Name(string name)
        {
            g_Device2Name = name;
            // Like SetDeviceName, but the 0x806 value is read through the primary handle
            // g_DevHandle, not through the second device.
            reg806Val = wregRead(0x806) & 0xFFFFF8FF;
            if (g_Dev2Handle != 0)
            {
                pertXCloseDev(g_Dev2Handle);
                g_Dev2Handle = 0;
            }
            g_Dev2Handle = pertXGetDeviceHandle(name);
            return 0;
        }
        public void SwitchOtherDevice(bool en)
        {
            // Calls are expected to alternate. Two calls with true in a row copy the second handle
            // into g_DevBuff, so a later false can't restore the primary; false without an earlier
            // true restores g_DevBuff's initial 0.
            if ((g_Dev2Handle == 0) && en)
                throw new Exception("Trying to switch device when no 2nd device is ready!");

            if (en)
            {
                g_DevBuff = g_DevHandle;
                g_DevHandle = g_Dev2Handle;
                g_DeviceNameBuf = g_DeviceName;
                g_DeviceName = g_Device2Name;
            }
            else
            {
                g_DevHandle = g_DevBuff;
                g_DeviceName = g_DeviceNameBuf;
            }
        }

        public string GetCurrentDeviceName()
        {
            return g_DeviceName;
        }

        public int GetCurrentDeviceHandle()
        {
            return g_DevHandle;

        }
        //ESID  adr,dat の型が違ったので、int から uint に変更
        public uint wregRead(uint addr)
        {
            // The native status is ignored; if the call leaves data untouched, the result is 0.
            int data = 0;
            // Addresses with bit 15 set are masked to the low 16 bits; any other address is
            // passed to the device as is.
            if ((addr & 0x8000) != 0)
            {
                // Masking matters only above 0xFFFF: 0x18000 has bit 15 set and is sent as 0x8000.
                pertXwRegReadSD(g_DevHandle, ((int)addr) & 0xFFFF, ref data);
                return (uint)data;
            }
            else
            {
                pertXwRegReadSD(g_DevHandle, (int)addr, ref data);
                return (uint)data;
            }
        }

        public uint wregWrite(uint addr, uint data)
        {
            // Writes pass the full address whether or not bit 15 is set.
            if ((addr & 0x8000) != 0)
            {
                // The native status is returned as uint, so a negative status shows up as a large
                // value such as 0xFFFFFFFF for -1.
                return (uint)pertXwRegWriteSD(g_DevHandle, (int)addr, (int)data);
            }
            else
                return (uint)pertXwRegWriteSD(g_DevHandle, (int)addr, (int)data);
        }

        public uint ddc_write(byte dev_addr, byte reg_offset, byte data)
        {
            pertXDdc_write(g_DevHandle, dev_addr, reg_offset, data);
            // After every write the method busy-waits 50000 µs (50 ms) through waitUs, which also
            // overwrites stime and etime. It returns 0 in every case.
            waitUs(50000);
            return 0;
        }

        public uint ddc_read(byte dev_addr, byte reg_offset)
        {
            uint retVal = 0;
            retVal = (uint)pertXDdc_read(g_DevHandle, dev_addr, reg_offset);
            // The native call returns -1 on failure, which becomes 0xFFFFFFFF here. That case is
            // logged and reported as 0, so callers can't tell a failure from a register holding 0.
            if (retVal == 0xFFFFFFFF)
            {
                g_hdcp2xTE_core.print_log("ddc_read failed!!!\r\n");
                return 0;
            }
            else
                return retVal & 0xFF;
        }

        public uint ddcHw_Read(byte dev_addr, byte reg_offset)
        {
            // The native return value is passed through unmasked, unlike ddc_read.
            return (uint)pertXDdcHw_read(g_DevHandle, dev_addr, reg_offset);
        }

        public uint ddcHw_Write(byte dev_addr, byte reg_offset, int data)
        {
            return (uint)pertXDdcHw_write(g_DevHandle, dev_addr, reg_offset, data);
        }
        public uint check_ddc_status()
        {
            // Polls status 0x805 while any of bits 0, 1, 4, 5 or 6 (mask 0x73) is set, for at most
            // 5000 ms. It returns 0 once they clear and 1 on an error bit or on timeout.
            uint data = wregRead(0x805);
            uint stall = 0;
            Stopwatch cTimer = new Stopwatch();
            cTimer.Start();

            while (((data & 0x73) != 0) && cTimer.ElapsedMilliseconds < 5000)
            {
                stall += 1;
                // Bit 5 (0x20) or bit 6 (0x40) ends the wait with an error; bit 5 is checked
                // first, so a status of 0x60 takes the NO ACK path.
                if ((data & 0x60) != 0)
                {
                    if ((data & 0x20) != 0)
                    {
                        // The status register is written with 0 and then with the same error bit
                        // that was seen, so 0x20 is written back for NO ACK and 0x40 for busy.
                        wregWrite(0x805, 0x00);
                        g_hdcp2xTE_core.print_log(string.Format("{0,-4}Error: DDC NO ACK!\r\n", ""));
                        wregWrite(0x805, 0x20);
                    }
                    else
                    {
                        wregWrite(0x805, 0x00);
                        g_hdcp2xTE_core.print_log(string.Format("{0,-4}Error: DDC busy!\r\n", ""));
                        wregWrite(0x805, 0x40);
                    }
                    return 1;
                }
                data = wregRead(0x805);
            }
            if (cTimer.ElapsedMilliseconds >= 5000)
            {
                // The timeout is reported through print_result, not print_log, together with the
                // last status value read.
                g_hdcp2xTE_core.print_result(string.Format("{0,-4}Error: Check DDC Status Timeout, Current Status:0x{1:x2}!\r\n", "", data));
                return 1;
            }
            else
                return 0;
        }
        public uint ddc_abort()
        {
            uint abort = 1;
            uint addr_0x800;
            uint addr_0x828;
            uint data;
            // Clears bit 9 of 0x800 and bit 20 of 0x828 by read-modify-write before any abort
            // command is issued.
            addr_0x800 = wregRead(0x800);
            addr_0x800 &= 0xFFFFFDFF;
            wregWrite(0x800, addr_0x800);
            addr_0x828 = wregRead(0x828);
            addr_0x828 &= 0xFFEFFFFF;
            wregWrite(0x828, addr_0x828);

            uint cmd_abort = 0xF;
            data = wregRead(0x805);
            uint err = 0;
            // The abort command is issued only while status bit 4 (0x10) is set; otherwise the
            // method returns 0 without touching 0x804.
            if ((data & 0x10) != 0)
            {                // previous command is not finished!
                // Command 0xF goes in bits 12 to 15 and is written twice, the second time with bit
                // 10 added, the same two-step pattern every DDC command in this class uses.
                wregWrite(0x804, cmd_abort << 12);
                wregWrite(0x804, (abort << 10 | cmd_abort << 12));
                err = check_ddc_status();
            }
            return err;
        }

        public uint clear_ddc_fifo()
        {
            uint err = 0;
            uint status = wregRead(0x808);
            uint gi = wregRead(0x805);
            uint cmd_clear = 1,
                 cmd_seq_clear = 9;
            // Repeats command 9 until FIFO count 0x808 is 0 and status bits 2 and 3 read as 01 (gi
            // & 0xC == 0x4). The only way out other than success is an error from
            // check_ddc_status.
            while ((status != 0 || (gi & 0xC) != 0x4))
            {
                wregWrite(0x804, cmd_seq_clear << 12);
                wregWrite(0x804, (cmd_clear << 10 | cmd_seq_clear << 12));
                err = check_ddc_status();
                status = wregRead(0x808);
                gi = wregRead(0x805);
                if (err != 0) return err;
            }
            return err;
        }

        public uint toggle_bit(uint regAddr, uint ctlbit, uint tryCnt = 3)
        {
            // The register is written with ctlbit cleared and then with it set, so ctlbit ends up
            // set whatever its starting state was. The method returns 0.
            uint data = wregRead(regAddr);
            data = data & ~ctlbit;
            wregWrite(regAddr, data);
            data = data | ctlbit;
            wregWrite(regAddr, data);
            return 0;
        }

        public uint ddc_writeburst(int dev_addr, int reg_offset, byte[] data, int count)
        {
            uint err = 0;
            uint cmd_clear = 1, cmd_wburst = 6;
            //addr_0x804: ddc command register

            if (!g_DevAddrWritten)
            {
                wregWrite(0x801, (uint)dev_addr);
                g_DevAddrWritten = true;
            }

            // write data to ddc master FIFO
            for (int i = 0; i < count; i++)
            {
                // Each byte goes into bits 8 to 15 of the data register. data must hold at least
                // count bytes.
                wregWrite(0x807, (uint)data[i] << 8);
            }

            //ddc move fifo contents to DDC device
            wregWrite(0x804, (uint)count | cmd_wburst << 12 | (uint)(reg_offset << 16));
            wregWrite(0x804, (uint)count | cmd_clear << 10 | cmd_wburst << 12 | (uint)(reg_offset << 16));

            // Unlike ddc_readburst, a write burst neither checks status beforehand nor clears the
            // FIFO, so it queues behind whatever the FIFO already holds.
            err = check_ddc_status();
            if (err != 0) return (err);
            return 0;
        }

        public uint ddc_readburst(int dev_addr, int reg_offset, byte[] data, int count, int bShortRead = 0, uint retryReadCnt = 3)
        {
            uint err = 0;
            uint fifo_cnt;
            uint cmd_clear = 1, cmd_readburst = 2;

            //addr_0x804: ddc command register
            //addr_0x807: ddc data register
            err = check_ddc_status();
            // A pending error from an earlier transfer is cleared with ddc_abort and
            // clear_ddc_fifo, but this call still fails with that error instead of retrying.
            if (err != 0)
            {
                ddc_abort();
                clear_ddc_fifo();
                return err;
            }

            if (!g_DevAddrWritten)
            {
                wregWrite(0x801, (uint)dev_addr);
                g_DevAddrWritten = true;
            }

            // The FIFO is emptied before the read command so that the count check at 0x808 covers
            // only this burst's bytes.
            err = clear_ddc_fifo();
            if (err != 0) return (err);

            // For example, count 2 at offset 0x08 writes 0x82002 and then 0x82402.
            wregWrite(0x804, (uint)count | cmd_readburst << 12 | (uint)(reg_offset << 16));
            wregWrite(0x804, (uint)count | cmd_clear << 10 | cmd_readburst << 12 | (uint)(reg_offset << 16));

            err = check_ddc_status();
            if (err != 0) return (err);

            // read all fifo contents
            fifo_cnt = wregRead(0x808);
            // A short or long FIFO leaves data untouched and returns 1, without popping or
            // clearing the bytes that did arrive.
            if (fifo_cnt != count)
            {
                g_hdcp2xTE_core.print_log(string.Format("Error: Read {0} bytes from {1}, but return {2} bytes!\r\n", count, reg_offset, fifo_cnt));
                return (1);
            }

            //addr_0x806: ddc global command register
            reg806Val |= 0x200;
            // Each byte is popped by writing 0x806 with bit 9 set and then reading the low byte of
            // 0x807.
            for (int i = 0; i < count; i++)
            {
                wregWrite(0x806, reg806Val);
                data[i] = (byte)(wregRead(0x807) & 0xFF);
            }
            // Only the cached value loses bit 9; register 0x806 is not written again here.
            reg806Val &= 0xFFFFFDFF;
            return (0);
        }

        public void wregReadViewer(uint base_addr = 0, uint num = 256, uint col_num = 4, uint word_size = 32)
        {
            uint rdata;
            uint i = 0;
            for (; i < col_num; i++)
            {
                // Column headers and values are printed the same way whatever word_size is.
                if (word_size == 32)
                    g_hdcp2xTE_core.print_log(string.Format("{0} ", i));
                else
                    g_hdcp2xTE_core.print_log(string.Format("{0} ", i));
            }
            g_hdcp2xTE_core.print_log(string.Format("\r\n "));
            i = 0;
            for (; i < num; i++)
            {
                // col_num must be nonzero, since i % col_num divides by it. Rows are labelled with
                // the decimal index, and consecutive register addresses are read, one per entry.
                if ((i % col_num) == 0)
                    g_hdcp2xTE_core.print_log(string.Format("{0} ", i));

                if (word_size == 32)
                {
                    rdata = wregRead(base_addr + i);
                    g_hdcp2xTE_core.print_log(string.Format("0x{0:X} ", rdata));
                }
                else
                {
                    rdata = wregRead(base_addr + i);
                    g_hdcp2xTE_core.print_log(string.Format("0x{0:X} ", rdata));
                }

                if (((i % col_num) == (col_num - 1)) || i == (num - 1))
                {
                    g_hdcp2xTE_core.print_log(string.Format("\r\n"));
                }
            }
        }

        //DLLインポート系の関数
        public uint getDeviceName(int num, ref string name)
        {
            // Always returns 0; the native status is not checked.
            pertXGetDeviceName(num, ref name);
            return 0;
        }

        //ESIDメモ、64bit 受け渡し確認
        public ulong interruptRead()
        {
            int[] dat = new int[2];
            ulong retVal = 0x0;
            pertXIntReadSD(g_DevHandle, ref dat[0], ref dat[1]);
            // main_vec fills the low 32 bits and sub_vec the high 32 bits. The uint cast keeps a
            // negative main_vec from spilling into the high half. For example, main 5 and sub 2
            // give 0x0000000200000005.
            retVal = ((ulong)dat[1] << 32) + (uint)dat[0];
            return retVal;
        }

        //AHB CONTROLLER
        public uint AHBRead(uint ahb_sel, uint ahb_addr)
        {
            // The read address register is written only when the address breaks the sequence or is
            // 0. For example, reads at 0x100 then 0x104 write the address once.
            if (g_ahb_Raddr != ahb_addr || ahb_addr == 0)
                wregWrite((uint)(ahb_sel + this.HRADDR), ahb_addr);
            uint retVal = wregRead((uint)(ahb_sel + this.HRDATA));
            g_ahb_Raddr = ahb_addr + 4;
            return retVal;
        }
        public uint AHBWrite(uint ahb_sel, uint ahb_addr, uint ahb_data)
        {
            // Same caching as AHBRead, using the write cache. The method returns 1 whatever the
            // register writes return.
            if (g_ahb_Waddr != ahb_addr || ahb_addr == 0)
                wregWrite((uint)(ahb_sel + this.HWADDR), ahb_addr);
            wregWrite((uint)(ahb_sel + this.HWDATA32), ahb_data);
            g_ahb_Waddr = ahb_addr + 4;
            return 1;
        }
        public uint AHBWriteShort(uint ahb_sel, uint ahb_addr, uint ahb_data)
        {
            if (g_ahb_Waddr != ahb_addr || ahb_addr == 0)
                wregWrite((uint)(ahb_sel + this.HWADDR), ahb_addr);
            wregWrite((uint)(ahb_sel + this.HWDATA16), ahb_data);
            // Advances the expected address by 2 after a 16-bit write, so consecutive halfword
            // writes share one address write.
            g_ahb_Waddr = ahb_addr + 2;
            return 1;
        }
        public uint AHBWriteByte(uint ahb_sel, uint ahb_addr, uint ahb_data)
        {
            if (g_ahb_Waddr != ahb_addr || ahb_addr == 0)
                wregWrite((uint)(ahb_sel + this.HWADDR), ahb_addr);
            wregWrite((uint)(ahb_sel + this.HWDATA8), ahb_data);
            // Advances by 1 after a byte write, so after a byte at 0x1003 a word write at 0x1004
            // skips the address register.
            g_ahb_Waddr = ahb_addr + 1;
            return 1;
        }
        public void AHBReadViewer(uint ahb_sel = 0, uint base_addr = 0, uint num = 256, uint col_num = 4, uint word_size = 32)
        {
            uint rdata;
            uint i = 0;
            for (; i < col_num; i++)
            {
                // Headers and row labels are entry indices in hex, not byte addresses. Entries are
                // read at base_addr + i*4.
                g_hdcp2xTE_core.print_log(string.Format("0x{0:X} ", i));
            }
            g_hdcp2xTE_core.print_log(string.Format("\r\n "));
            i = 0;
            for (; i < num; i++)
            {
                if ((i % col_num) == 0)
                    g_hdcp2xTE_core.print_log(string.Format("0x{0:X} ", i));

                // Only word_size 32 reads and prints values; any other size prints just row labels
                // and line breaks.
                if (word_size == 32)
                {
                    rdata = AHBRead(ahb_sel, base_addr + i * 4);
                    g_hdcp2xTE_core.print_log(string.Format("0x{0:X} ", rdata));
                }
                if (((i % col_num) == (col_num - 1)) || i == (num - 1))
                {
                    g_hdcp2xTE_core.print_log(string.Format("\r\n"));
                }
            }
        }
        public uint AHBReadByte(uint ahb_sel, uint ahb_addr)
        {
            // Resetting the read cache forces every byte read to rewrite the address register.
            g_ahb_Raddr = (uint)0;
            // Reads the aligned word and shifts out the wanted lane. For example, address 0x1006
            // reads 0x1004 and returns bits 16 to 23.
            return ((AHBRead(ahb_sel, (ahb_addr & 0xFFFFFFFC)) >> (int)(8 * (ahb_addr % 4))) & 0xFF);
        }

        //I2C INTF
        public void i2c_init(uint port)
        {
            // Bit 0 is the data line and bit 1 the clock line, as the write patterns below show;
            // 0x3 leaves both high.
            wregWrite(port, 0x3);
        }
        public uint i2c_start(uint port)
        {
            uint val = 0;
            // With clock high, data goes low (0x2), which is the start condition; each step is
            // read back and checked on bits 0 and 1.
            wregWrite(port, 0x2);
            val = wregRead(port);
            if ((val & 0x3) != 0x2)
            {
                // If a line didn't follow, both are released high and 0 is returned; 1 means the
                // start completed.
                wregWrite(port, 0x3);
                return 0;
            }
            wregWrite(port, 0x0);
            val = wregRead(port);
            if ((val & 0x3) != 0x0)
            {
                wregWrite(port, 0x3);
                return 0;
            }
            return 1;
        }
        public uint i2c_stop(uint port)
        {
            uint val = 0;
            // Data goes low with clock high, then rises via i2c_init, which is the stop condition.
            // 1 is returned only if both lines read back high.
            wregWrite(port, 0x2);
            val = wregRead(port);
            if ((val & 0x3) != 0x2)
            {
                i2c_init(port);
                return 0;
            }
            i2c_init(port);
            val = wregRead(port);
            if ((val & 0x3) != 0x3)
            {
                return 0;
            }
            return 1;
        }
        public uint i2c_wbyte(uint port, uint data)
        {
            uint val = 0;
            for (uint i = 0; i < 8; i++)
            {
                // Sends the most significant bit first, pulsing the clock (bit 1) with the data
                // bit held on bit 0: 1,3,1 sends a 1 and 0,2,0 sends a 0.
                if ((data & 0x80) == 0x80)
                {
                    wregWrite(port, 0x1);
                    wregWrite(port, 0x3);
                    wregWrite(port, 0x1);
                }
                else
                {
                    wregWrite(port, 0x0);
                    wregWrite(port, 0x2);
                    wregWrite(port, 0x0);
                }
                data <<= 1;
            }

            // Data is released high for a ninth clock and sampled while the clock is high; a 0 on
            // bit 0 is the acknowledge and returns 1, and a 1 returns 0.
            wregWrite(port, 0x1);
            wregWrite(port, 0x3);
            val = wregRead(port);
            if ((val & 0x1) != 0)
            {
                wregWrite(port, 0x1);
                return 0;
            }
            else
            {
                wregWrite(port, 0x1);
                return 1;
            }
        }
        public uint i2c_rbyte(uint port, uint last_data)
        {
            uint data = 0;
            uint tmp = 0;
            // Each bit is sampled from bit 0 while the clock is high, with data held at 1, and
            // shifted in with the most significant bit first.
            for (uint i = 0; i < 8; i++)
            {
                wregWrite(port, 0x1);
                wregWrite(port, 0x3);
                tmp = wregRead(port);
                wregWrite(port, 0x1);
                data = data << 1 | (tmp & 0x1);
            }
            // After the byte, a nonzero last_data clocks out a 1 (no acknowledge) and 0 clocks out
            // a 0 (acknowledge).
            if (last_data != 0)
            {
                wregWrite(port, 0x1);
                wregWrite(port, 0x3);
                wregWrite(port, 0x1);
            }
            else
            {
                wregWrite(port, 0x0);
                wregWrite(port, 0x2);
                wregWrite(port, 0x0);
            }
            return data;
        }
        public uint i2c_write(uint port, uint dev_addr, uint reg_addr, byte[] data, uint data_size)
        {
            // Sends start, the slave address, reg_addr, then data_size bytes, then stop. It
            // returns 1 only if every step succeeded.
            i2c_init(port);
            if (i2c_start(port) == 0)
            {
                return 0;
            }
            // Clearing bit 0 marks the transfer as a write; for example, 0xA1 is sent as 0xA0.
            dev_addr = dev_addr & 0xFE;
            if (i2c_wbyte(port, dev_addr) == 0)
            {
                // On a missing acknowledge the lines are released to 0x3 without a stop sequence.
                wregWrite(port, 0x3);
                return 0;
            }
            if (i2c_wbyte(port, reg_addr) == 0)
            {
                wregWrite(port, 0x3);
                return 0;
            }
            for (uint i = 0; i < data_size; i++)
            {
                if (i2c_wbyte(port, data[i]) == 0)
                {
                    wregWrite(port, 0x3);
                    return 0;
                }
            }
            if (i2c_stop(port) == 0)
            {
                return 0;
            }
            return 1;
        }

        public long get_timeUs()
        {
            // DateTime ticks are 100 ns, so dividing by 10 gives microseconds of wall-clock time,
            // and a change to the system clock shifts these readings.
            return DateTime.Now.Ticks / 10;
        }
        public void print_timeUs()
        {
            stime = get_timeUs();
            g_hdcp2xTE_core.print_log(string.Format("Current time:{0:D} ", stime));
        }

        public void start_timer()
        { stime = get_timeUs(); }

        public long waitUs(long wait_time)
        {
            // Busy-waits on the CPU and overwrites stime and etime. The return value is the
            // elapsed time, at least wait_time.
            start_timer();
            long retVal;
            do
            {
                etime = get_timeUs();
                retVal = get_timeUs_diff();
            }
            while (retVal < wait_time);

            return retVal;
        }

        public long get_timeUs_diff()
        {
            etime = get_timeUs();
            long timediff = etime - stime;
            // A negative difference has the full DateTime tick range added to it.
            if (timediff < 0)
            {
                timediff += (DateTime.MaxValue.Ticks - DateTime.MinValue.Ticks);
            }
            return timediff;
        }

        public void AHB_mem_printf(string name, string fname, uint ahb_sel, uint base_addr, uint byte_cnt, uint size = 32, uint word_swap = 0, uint byte_swap = 0, uint new_line = 1)
        {
            uint i = 0, j = 0, data = 0;
            // A new_line of 0 prints nothing. Otherwise new_line is the number of entries per
            // output line.
            if (new_line != 0)
            {
                if (size != 32 && size != 16 && size != 8)
                {
                    g_hdcp2xTE_core.print_log(string.Format("Error: The value({0}) for size is allowed among 32, 16, and 8\r\n", size));
                    return;
                }
                if (size == 32)
                {
                    // A misaligned base_addr only draws a warning; the read still starts at
                    // base_addr.
                    if (base_addr % 4 != 0)
                    {
                        g_hdcp2xTE_core.print_log(string.Format("Warning, Address has to be divided by 4\r\n"));
                    }
                }
                else if (size == 16)
                {
                    if (base_addr % 2 != 0)
                    {
                        g_hdcp2xTE_core.print_log(string.Format("Warning, Address has to be divided by 2\r\n"));
                    }
                }
                g_hdcp2xTE_core.print_log(string.Format("\r\n{0}: ", name));
                byte[] tmp_array = new byte[byte_cnt];
                AHB_read_array(ahb_sel, base_addr, byte_cnt, ref tmp_array);
                swap(word_swap, byte_swap, ref tmp_array, byte_cnt);

                // Integer division drops leftover bytes; for example, byte_cnt 6 in 32-bit mode
                // prints one word and skips the last 2 bytes.
                uint cycle_size = (size == 32 ? byte_cnt / 4 : size == 16 ? byte_cnt / 2 : byte_cnt);
                for (i = 0; i < cycle_size; i++)
                {
                    data = 0;
                    //changed the logic in ms2925 to create correct data in 16-bit mode
                    if (size == 32)
                    {
                        // Entries are assembled little-endian; for example, bytes 78 56 34 12
                        // print as 12345678.
                        data = (uint)(tmp_array[i * 4 + 3] & 0xFF) << 24 | (uint)(tmp_array[i * 4 + 2] & 0xFF) << 16 | (uint)(tmp_array[i * 4 + 1] & 0xFF) << 8 | (uint)(tmp_array[i * 4 + 0] & 0xFF);
                        g_hdcp2xTE_core.print_log(string.Format("{0:X8} ", data));
                    }
                    else if (size == 16)
                    {
                        data = (uint)(tmp_array[i * 2 + 1] & 0xFF) << 8 | (uint)(tmp_array[i * 2 + 0] & 0xFF);
                        g_hdcp2xTE_core.print_log(string.Format("{0:X4} ", data));
                    }
                    else if (size == 8)
                    {
                        data = (uint)(tmp_array[i] & 0xFF);
                        g_hdcp2xTE_core.print_log(string.Format("{0:X2} ", data));
                    }
                    if ((i + 1) % new_line == 0 || i == byte_cnt - 1)
                    {
                        g_hdcp2xTE_core.print_log(string.Format("\r\n"));
                    }
                }
            }
        }

        public void array_printf(string name, string fname, byte[] array, uint offset, uint cnt, uint size = 8, uint new_line = 16)
        {
            if (new_line != 0)
            {
                g_hdcp2xTE_core.print_log(string.Format("\r\n{0}: ", name));
                // cnt is the end index, not a count: offset 2 and cnt 6 print array[2] to
                // array[5], with line breaks counted from offset.
                for (uint i = offset; i < cnt; i++)
                {
                    g_hdcp2xTE_core.print_log(string.Format("{0:X2} ", array[i]));
                    if ((i + 1 - offset) % new_line == 0 || i == cnt - 1)
                        g_hdcp2xTE_core.print_log(string.Format("\r\n"));
                }
            }
        }

        public void AHB_write_array(uint ahb_sel, uint addr, uint byte_cnt, byte[] payload)
        {
            int i = 0;
            // Bytes are written one at a time until addr is 4-aligned, then whole little-endian
            // words, then the remaining bytes. For example, 7 bytes at 0x1002 become bytes at
            // 0x1002 and 0x1003, a word at 0x1004 and a byte at 0x1008.
            while (addr % 4 != 0)
            {
                AHBWriteByte(ahb_sel, addr++, payload[i++]);
                byte_cnt--;
                if (byte_cnt <= 0) return;
            }
            while (byte_cnt >= 4)
            {
                uint data = ((uint)payload[i++] & 0xFF) << 0;
                data |= ((uint)payload[i++] << 8 & 0xFF00);
                data |= ((uint)payload[i++] << 16 & 0xFF0000);
                data |= ((uint)payload[i++] << 24 & 0xFF000000);
                byte_cnt = byte_cnt - 4;
                // Byte and word writes share g_ahb_Waddr, so the word following the leading bytes
                // skips the address write.
                AHBWrite(ahb_sel, addr, data);
                addr = addr + 4;
            }
            while (byte_cnt > 0)
            {
                AHBWriteByte(ahb_sel, addr++, payload[i++]);
                byte_cnt--;
                if (byte_cnt <= 0) return;
            }
        }

        public void AHB_read_array(uint ahb_sel, uint addr, uint byte_cnt, ref byte[] msg_payload)
        {
            uint i = 0;
            // Same three phases as AHB_write_array; msg_payload must hold byte_cnt bytes.
            while (addr % 4 != 0)
            {
                msg_payload[i++] = (byte)AHBReadByte(ahb_sel, addr++);
                byte_cnt--;
                if (byte_cnt <= 0) return;
            }
            while (byte_cnt >= 4)
            {
                // Each word is split little-endian, with the lowest byte stored first.
                uint data = AHBRead(ahb_sel, addr);
                addr = addr + 4;
                msg_payload[i++] = (byte)((data >> 0) & 0xFF);
                msg_payload[i++] = (byte)((data >> 8) & 0xFF);
                msg_payload[i++] = (byte)((data >> 16) & 0xFF);
                msg_payload[i++] = (byte)((data >> 24) & 0xFF);
                byte_cnt = byte_cnt - 4;
            }
            while (byte_cnt > 0)
            {
                // Trailing bytes go through AHBReadByte, so each one rewrites the address
                // register.
                msg_payload[i++] = (byte)AHBReadByte(ahb_sel, addr++);
                byte_cnt--;
            }
        }

        //mem_copy
        public void AHB_copy(uint ahb_sel, uint raddr, uint rbyte_cnt, uint waddr, uint wbyte_cnt, uint word_swap = 0, uint byte_swap = 0)
        {
            // The buffer is sized to the larger count. If wbyte_cnt exceeds rbyte_cnt the extra
            // bytes written are zeros, and if it is smaller the tail of the read data is not
            // written.
            uint tmp_size = rbyte_cnt > wbyte_cnt ? rbyte_cnt : wbyte_cnt;
            byte[] ary0 = new byte[tmp_size];
            for (long i = 0; i < tmp_size; i++)
            {
                ary0[i] = 0x0;
            }
            AHB_read_array(ahb_sel, raddr, rbyte_cnt, ref ary0);
            // The swap covers only the bytes that were read, so a size that isn't a multiple of 4
            // leaves them unswapped.
            swap(word_swap, byte_swap, ref ary0, rbyte_cnt);
            AHB_write_array(ahb_sel, waddr, wbyte_cnt, ary0);
        }

        //mem_diff
        public uint AHB_diff_mem(uint ahb_sel, uint r0addr, uint r1addr, uint byte_cnt, uint word_swap = 0, uint byte_swap = 0, uint not_print = 0)
        {
            uint i = 0;
            byte[] ary0 = new byte[byte_cnt];
            AHB_read_array(ahb_sel, r0addr, byte_cnt, ref ary0);
            byte[] ary1 = new byte[byte_cnt];
            AHB_read_array(ahb_sel, r1addr, byte_cnt, ref ary1);
            // Only the first region is swapped before the comparison; the second is compared as
            // read.
            swap(word_swap, byte_swap, ref ary0, byte_cnt);

            // Returns 1 at the first differing byte (logged unless not_print is nonzero) and 0
            // when all bytes match.
            for (i = 0; i < byte_cnt; i++)
            {
                if (ary0[i] != ary1[i])
                {
                    if (not_print == 0)
                        g_hdcp2xTE_core.print_result(string.Format("Error({0}): Diff during {1}'th compare R0(0x{2:X}) R1(0x{3:X})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, i, ary0[i], ary1[i]));
                    return 1;
                }
            }
            return 0;
        }

        public uint AHB_diff_const(uint ahb_sel, uint r0addr, uint cnst, uint byte_cnt)
        {
            uint i = 0;
            byte[] ary0 = new byte[byte_cnt];
            AHB_read_array(ahb_sel, r0addr, byte_cnt, ref ary0);
            for (i = 0; i < byte_cnt; i++)
            {
                // Each byte is compared with cnst as a uint, so a cnst above 0xFF reports a
                // difference at byte 0.
                if (ary0[i] != cnst)
                {
                    g_hdcp2xTE_core.print_result(string.Format("Error({0}): Diff during {1}'th compare R0(0x{2:X}) R1(0x{3:X})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, i, ary0[i], cnst));
                    return 1;
                }
            }
            return 0;
        }

        public uint AHB_diff_array(uint ahb_sel, uint word_swap, uint byte_swap, uint r0addr, byte[] r1payload, uint byte_cnt)
        {
            uint i = 0;
            byte[] ary0 = new byte[byte_cnt];
            AHB_read_array(ahb_sel, r0addr, byte_cnt, ref ary0);
            // The read bytes are swapped, then compared against r1payload, which must hold
            // byte_cnt bytes.
            swap(word_swap, byte_swap, ref ary0, byte_cnt);
            for (i = 0; i < byte_cnt; i++)
            {
                if (ary0[i] != r1payload[i])
                {
                    g_hdcp2xTE_core.print_result(string.Format("Error({0}): Diff during {1}'th compare R0(0x{2:X}) R1(0x{3:X})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, i, ary0[i], r1payload[i]));
                    return 1;
                }
            }
            return 0;
        }

        public void swap(uint word_swap, uint byte_swap, ref byte[] payload, uint size)
        {
            // A swap is skipped, and the payload left unchanged, when size isn't a multiple of 4.
            // Flags count only when equal to 1.
            if ((word_swap == 1 || byte_swap == 1) && (size % 4) != 0)
                return;
            if (word_swap == 1 && byte_swap == 1)
            {
                // With both flags set, the whole buffer is reversed; for example, bytes 0..7
                // become 7..0.
                for (uint i = 0; i < size / 2; i++)
                {
                    byte temp = payload[i];
                    payload[i] = payload[size - 1 - i];
                    payload[size - 1 - i] = temp;
                }
            }
            else if (word_swap == 1 && byte_swap == 0)
            {
                // Word swap only reverses the order of 4-byte words and keeps byte order inside
                // each word. For size 8, word 0 and word 1 trade places; a middle word of an odd
                // word count is swapped with itself.
                for (uint i = 0; i < size / 2; i += 4)
                {
                    byte byte0 = payload[i + 0];
                    byte byte1 = payload[i + 1];
                    byte byte2 = payload[i + 2];
                    byte byte3 = payload[i + 3];
                    payload[i + 0] = payload[size - i - 4 + 0];
                    payload[i + 1] = payload[size - i - 4 + 1];
                    payload[i + 2] = payload[size - i - 4 + 2];
                    payload[i + 3] = payload[size - i - 4 + 3];
                    payload[size - i - 4 + 0] = byte0;
                    payload[size - i - 4 + 1] = byte1;
                    payload[size - i - 4 + 2] = byte2;
                    payload[size - i - 4 + 3] = byte3;
                }
            }
            else if (word_swap == 0 && byte_swap == 1)
            {
                // Byte swap only reverses the bytes inside each word; for example, 12 34 56 78
                // becomes 78 56 34 12.
                for (uint i = 0; i < size; i += 4)
                {
                    byte byte0 = payload[i + 0];
                    byte byte1 = payload[i + 1];
                    byte byte2 = payload[i + 2];
                    byte byte3 = payload[i + 3];
                    payload[i + 0] = byte3;
                    payload[i + 1] = byte2;
                    payload[i + 2] = byte1;
                    payload[i + 3] = byte0;
                }
            }
        }

        public uint array_diff(byte[] diff0_array, uint diff0_size, byte[] diff1_array, uint diff1_size, uint display = 1)
        {
            // Returns 1 when the sizes differ or at the first differing byte, and 0 when the
            // arrays match. A display of 0 suppresses the messages.
            if (diff0_size != diff1_size)
            {
                if (display != 0)
                    g_hdcp2xTE_core.print_result(string.Format("Error({0}): array size is differnt({1},{2})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, diff0_size, diff1_size));
                return 1;
            }
            for (uint i = 0; i < diff0_size; i++)
            {
                if (diff0_array[i] != diff1_array[i])
                {
                    if (display != 0)
                        g_hdcp2xTE_core.print_result(string.Format("Error({0}): Diff during {1}'th compare R0(0x{2:X}) R1(0x{3:X})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, i, diff0_array[i], diff1_array[i]));
                    return 1;
                }
            }
            return 0;
        }

        public uint WriteAn(byte[] An)
        {
            uint retVal = 0xFFFF;
            // Writes 8 bytes at offset 0x18 of slave 0x74 and returns ddc_writeburst's status.
            retVal = ddc_writeburst(0x74, 0x18, An, 8);
            return retVal;
        }

        public uint WriteAksv(byte[] Aksv)
        {
            uint retVal = 0xFFFF;
            // Writes 5 bytes at offset 0x10 of slave 0x74.
            retVal = ddc_writeburst(0x74, 0x10, Aksv, 5);
            return retVal;
        }

        public uint WriteAinfo(byte[] AInfo)
        {
            uint retVal = 0xFFFF;
            // Writes 1 byte at offset 0x15 of slave 0x74.
            retVal = ddc_writeburst(0x74, 0x15, AInfo, 1);
            return retVal;
        }

        public uint ReadRip(ref uint Rip, uint bShortRead = 0)
        {
            byte[] data = new byte[2];
            uint retVal = 0;
            retVal = ddc_readburst(0x74, 0x08, data, 2, (int)bShortRead, 3);
            if (retVal != 0)
                return retVal;

            // The two bytes from offset 0x08 are combined little-endian; for example, 0x34 then
            // 0x12 gives 0x1234. Rip is left unchanged on failure.
            Rip = ((uint)data[1] << 8) + data[0];
            return 0;
        }

        public uint ReadRipInit(uint bShortRead = 0)
        {
            uint slv_Addr = 0x74;
            // ReadRipInit, ReadRipDDCStart and ReadRipFromFiFo split ddc_readburst into three
            // steps that must run in this order. Unlike ddc_readburst, there is no status check or
            // abort beforehand.
            if (!g_DevAddrWritten)
            {
                wregWrite(0x801, slv_Addr);
                g_DevAddrWritten = true;
            }

            // Note:  Clear the FIFO to prepare for data received
            clear_ddc_fifo();

            return 0;
        }

        public uint ReadRipDDCStart(uint bShortRead = 0)
        {
            uint retVal = 0;
            uint offsetAddr = 0x8;
            uint ripByteCnt = 2;
            uint cmd_clear = 1, cmd_readburst = 2;

            // Issues a 2-byte read at offset 0x08: 0x82002, then 0x82402 with bit 10 added.
            wregWrite(0x804, ripByteCnt | (cmd_readburst << 12) | (offsetAddr << 16));
            wregWrite(0x804, ripByteCnt | (cmd_clear << 10) | (cmd_readburst << 12) | (offsetAddr << 16));

            retVal = check_ddc_status();

            if (retVal != 0) return retVal;

            return retVal;
        }

        public uint ReadRipFromFiFo(ref uint Rip)
        {
            uint retVal = 0;
            uint ripByteCnt = 2;
            byte[] data = new byte[2];
            uint ripCnt = wregRead(0x808);
            uint offsetAddr = 0x8;

            // read all fifo contents
            if (ripCnt != ripByteCnt)
            {
                g_hdcp2xTE_core.print_log(string.Format("Error: Read {0} bytes from {1}, but return {2} bytes!\r\n", ripByteCnt, offsetAddr, ripCnt));
                return (1);
            }

            //addr_0x806: ddc global command register
            reg806Val |= 0x200;
            for (int i = 0; i < ripByteCnt; i++)
            {
                wregWrite(0x806, reg806Val);
                data[i] = (byte)(wregRead(0x807) & 0xFF);
            }
            reg806Val &= (0xFFFFFDFF);

            Rip = ((uint)data[1] << 8) + data[0];
            return retVal;
        }

        public uint ReadVp(ref byte[] Vp)
        {
            byte[] data = new byte[4];
            uint retVal = 0;
            uint i = 0;
            uint j = 0;

            i = 0;
            // Reads 20 bytes as five 4-byte bursts at offsets 0x20, 0x24, 0x28, 0x2C and 0x30 into
            // Vp, which must hold at least 20 bytes.
            for (; i < ((uint)20 / 4); i++)
            {
                retVal = ddc_readburst(0x74, 0x20 + 4 * (int)i, data, 4, 0, 3);

                j = 0;
                for (; j < 4; j++)
                {
                    // The bytes are copied before retVal is checked, so a failed chunk stores the
                    // buffer's previous contents (zeros for the first chunk) before the method
                    // returns.
                    Vp[4 * i + j] = data[j];
                }

                if (retVal != 0)
                    return retVal;
            }
            return 0;
        }

        public uint ReadBstatus(ref byte[] Bstatus)
        {
            uint retVal = 0;
            // Reads 2 bytes from offset 0x41 into Bstatus, which must hold at least 2 bytes.
            retVal = ddc_readburst(0x74, 0x41, Bstatus, 2, 0, 3);
            return retVal;
        }

        public uint ReadKSV(ref byte[] KSV)
        {
            uint retVal = 0;
            // @@@@  Since there're one more registers between KSV and BINFO@@@@, the start reg address for KSV should change back from 0x41 to 0x43
            retVal = ddc_readburst(0x74, 0x43, KSV, 5, 0, 3);
            return retVal;
        }

        public uint RepReadKSV(ref byte[] KSV, uint devcnt)
        {
            uint retVal = 0;
            // Same pending-error handling as ddc_readburst, after which the read bypasses the FIFO
            // path and uses the native software burst.
            retVal = check_ddc_status();
            if (retVal != 0)
            {
                ddc_abort();
                clear_ddc_fifo();
                return retVal;
            }

            // Reads devcnt * 5 bytes from offset 0x43; KSV must hold that many, and the native
            // status is returned.
            retVal = (uint)pertXDdcSw_ReadBurst(g_DevHandle, 0x74, 0x43, KSV, (int)(devcnt * 5));//REPEATER
            return retVal;
        }

        public uint ReadBcaps(ref byte[] Bcaps)
        {
            uint retVal = 0;
            // Reads 1 byte from offset 0x40.
            retVal = ddc_readburst(0x74, 0x40, Bcaps, 1, 0, 3);
            return retVal;
        }

        public uint ReadBksv(ref ulong Bksv)
        {
            uint retVal = 0;
            int i = 0;
            byte[] data = new byte[5];
            retVal = ddc_readburst(0x74, 0x00, data, 5, 0, 3);
            if (retVal != 0)
                return retVal;
            Bksv = 0;
            // Builds a 40-bit value with data[4] as the most significant byte; for example, bytes
            // 01 02 03 04 05 give 0x0504030201.
            for (i = 4; i >= 0; i--)
            {
                Bksv = Bksv << 8 | data[i];
            }
            return retVal;
        }

        public ulong GetKm(ulong[] PrivateKey, ulong Ksv)
        {
            int i;
            UInt64 result = 0;
            // Sums PrivateKey[i] for each set bit i among bits 0 to 39 of Ksv, keeping 56 bits
            // after each addition; for example, Ksv 0b101 gives (key0 + key2) & 0xFFFFFFFFFFFFFF.
            // PrivateKey needs 40 entries.
            for (i = 0; i < 40; i++)
                if ((Ksv & ((UInt64)0x1 << i)) != 0)
                {
                    result += PrivateKey[i];
                    result &= (UInt64)0xFFFFFFFFFFFFFF;
                }
            return result;
        }

        public uint HDCPAuthenticationCal(ulong Km, ulong REPEATER, ulong An, ref ulong Ks, ref ulong R0, ref ulong M0)
        {
            // Ks, R0 and M0 come back from the native call, and 0 is returned in every case.
            HDCPAuthentication(Km, REPEATER, An, ref Ks, ref R0, ref M0);
            return 0;
        }

        public uint Sha1Cal(byte[] message_array, uint length, ref byte[] result)
        {
            int retVal = -1;
            // result must be allocated by the caller; the native return value is passed back as
            // uint.
            retVal = sha1caculate(message_array, length, result);
            return (uint)retVal;
        }

        public uint SalzburgI2cRead(byte slaveAddr, byte offset, out byte data)
        {
            pertXI2cPathSelect(0);
            byte[] tmpData = new byte[1];
            // data receives tmpData[0] whatever the native status is, so on failure it holds 0.
            var retval =  (uint)pertXDdcSw_ReadBurst(g_DevHandle, slaveAddr, offset, tmpData, 1);
            data = tmpData[0];
            return retval;
        }

        public uint SalzburgI2cWrite(byte slaveAddr, byte offset, byte data)
        {
            pertXI2cPathSelect(0);
            byte[] tmpData = new byte[1];
            tmpData[0] = data;
            return (uint)pertXDdcSw_WriteBurst(g_DevHandle, slaveAddr, offset, tmpData, 1);
        }

        public List<byte> BaseBoardEdidRead()
        {
            // Uses I2C path 1 and reads the first 256 bytes at slave address 0xA0, offset 0. The
            // native status codes are ignored.
            pertXI2cPathSelect(1);

            byte[] data = new byte[256];
            byte slvAddr = 0b1010_0000;
            byte offset = 0b00;
            pertXDdcSw_ReadBurst(g_DevHandle, slvAddr, offset, data, 0x100);

            //EDIDExtensionチェック
            if (data[126] == 0x03)//3EDID_512byteのデータ 
            {
                //3EDIDの場合は、2[0000_0010]と3[0000_0011]の2つのデータを確認する 
                byte[] extensionData = new byte[256];
                int extensionStructure = 0x1;
                pertXDdcSw_ReadBurst_segment(g_DevHandle, slvAddr, extensionStructure, offset, extensionData, 256);
                //Byte配列2つを合流して、テンポラリに保存して返却 
                byte[] edidData = new byte[512];
                Buffer.BlockCopy(data, 0, edidData, 0, data.Length);
                Buffer.BlockCopy(extensionData, 0, edidData, data.Length, 256);
                return new List<byte>(edidData);
            }
            else if (data[126] == 0x02)//2EDID_384byteのデータ
            {
                //2EDIDの場合は、3を読む 
                byte[] extensionData = new byte[128];
                int extensionStructure = 0x1;
                pertXDdcSw_ReadBurst_segment(g_DevHandle, slvAddr, extensionStructure, offset, extensionData, 128);
                byte[] edidData = new byte[384];
                Buffer.BlockCopy(data, 0, edidData, 0, data.Length);
                //Byte配列2つを合流して、テンポラリに保存して返却 
                Buffer.BlockCopy(extensionData, 0, edidData, data.Length, 128);
                return new List<byte>(edidData);
            }
            //2,3のどちらでもなければ　結合せず、返却 
            return new List<byte>(data);
        }

        public  void readDeviceId(string devName,int addr,ref int data)
        {
            // Opens a separate handle for devName on each call and reads addr through it, leaving
            // g_DevHandle and the current device unchanged.
            int paramHandle = pertXGetDeviceHandle(devName);
            pertXwRegReadSD(paramHandle, addr, ref data);
        }
    }
}
