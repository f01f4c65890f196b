/*
 * Drives a camera over PTP by sending sub-commands of operation 0x9999 through the connection held
 * in CameraInfo. Each sub-command is packed as a uint array whose first entry is the command.
 * Subclasses implement loading and setting of parameters on top of the propcase read and write
 * helpers, keeping values in the shared ParametersData. A refused call surfaces as a CamException.
 */
using System;
using System.Runtime.InteropServices;
using Mars.Common;

namespace Mars.quariVia.Ps.Camera
{
    // the camera that a driver talks to
    class CameraInfo
    {
        public CameraInfo(CameraConnection connection)
        {
            Connection = connection;
        }

        public CameraConnection Connection { get; private set; }
    }

    /// <summary>
    /// Drivers derive from this class. The ParametersData passed in is the shared store that
    /// callers fill before setParam and read after loadParams.
    /// </summary>
    abstract class CamBase
    {
        // sub-commands of the camera's operation 0x9999
        public const uint ReadPropcaseCmd = 0x81;
        public const uint WritePropcaseCmd = 0x82;
        public const uint GetZoomCmd = 0x83;
        public const uint SetZoomCmd = 0x84;
        public const uint GetBatteryLevelCmd = 0x85;

        private CameraInfo info;

        public CamBase(CameraInfo info, ParametersData pd)
        {
            this.info = info;
            Parameters = pd;
        }

        public ParametersData Parameters { get; private set; }

        public abstract void loadParams();

        public abstract void setParam(ParametersData.ParametersId id);

        // re-reads what the camera changes by itself
        public virtual void updateParams()
        {
            Parameters.Zoom_Camera = getZoom();
            Parameters.BatteryLevel_Camera = LoadBatteryLevel();
        }

        public virtual int getZoom()
        {
            return runContFunc(new uint[] { GetZoomCmd });
        }

        protected uint[] setZoomFromParam()
        {
            return new uint[] { SetZoomCmd, (uint)Parameters.Zoom_Camera };
        }

        // runs one sub-command of 0x9999 and returns the first response parameter
        protected int runContFunc(uint[] wparams)
        {
            ushort nRspCode;
            // Holds the five 4-byte response parameters that the connection copies back; only the
            // first is read.
            IntPtr pRData = Marshal.AllocHGlobal(20);

            int rc = PtpAction(
                2, 0x9999,
                wparams, (uint)wparams.Length, null, 0,
                out nRspCode, pRData, IntPtr.Zero, 0);
            // The result is read and the buffer freed before the check, so the memory is released
            // on both the success path and the exception path.
            int result = Marshal.ReadInt32(pRData);
            Marshal.FreeHGlobal(pRData);

            // The connection returns 0 on a PTP error response. The message names the sub-command,
            // for example 0x81 for a propcase read.
            if (rc == 0)
            {
                throw new CamException(string.Format("camera call 0x{0:X} failed: code - {1}", wparams[0], nRspCode));
            }

            return result;
        }

        protected int readPropety(uint propNum)
        {
            return runContFunc(new uint[] { ReadPropcaseCmd, propNum });
        }

        protected void writePropety(uint propNum, int val)
        {
            // A negative value such as -64 survives the cast to uint and the connection's cast
            // back, since the bit pattern is kept.
            runContFunc(new uint[] { WritePropcaseCmd, propNum, (uint)val });
        }

        protected int LoadBatteryLevel()
        {
            return runContFunc(new uint[] { GetBatteryLevelCmd });
        }

        // CHDK's propset 4
        protected virtual void GetFlashPowerPropNums(out uint flashAdjustMode, out uint flashManualOutput)
        {
            flashAdjustMode = 121;
            flashManualOutput = 141;
        }

        // Auto 0, or the manual output (0 low, 1 medium, 2 high) plus 1
        protected int LoadFlashPower()
        {
            uint flashAdjustMode;
            uint flashManualOutput;
            GetFlashPowerPropNums(out flashAdjustMode, out flashManualOutput);

            // For example, adjust mode 1 with output 1 loads as 2, while adjust mode 0 loads as 0
            // whatever the output holds.
            if (readPropety(flashAdjustMode) == 0)
            {
                return 0;
            }

            return readPropety(flashManualOutput) + 1;
        }

        protected void SetFlashPower()
        {
            uint flashAdjustMode;
            uint flashManualOutput;
            GetFlashPowerPropNums(out flashAdjustMode, out flashManualOutput);

            int power = Parameters.FlashPower_Camera;

            // Auto only clears the adjust mode and leaves the manual output as it was. Power 3
            // writes output 2, then adjust mode 1.
            if (power == 0)
            {
                writePropety(flashAdjustMode, 0);
                return;
            }

            writePropety(flashManualOutput, power - 1);
            writePropety(flashAdjustMode, 1);
        }

        protected int PtpAction(int dataPhase, ushort opCode,
            uint[] parameters, uint paramCount, byte[] data, uint dataSize,
            out ushort responseCode, IntPtr responseParams, IntPtr dataOut, uint dataOutSize)
        {
            return info.Connection.PtpAction(dataPhase, opCode,
                parameters, paramCount, data, dataSize,
                out responseCode, responseParams, dataOut, dataOutSize);
        }
    }
}
