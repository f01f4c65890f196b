// A stand-in for the USB (PTP) connection to a real Canon PowerShot camera, which can't be had here.
// It holds a camera's state (propcases, lens position, battery level) and answers the
// sub-commands of operation 0x9999 that CamBase sends from that state.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mars.quariVia.Ps.Camera
{
    class CameraConnection
    {
        private const ushort ResponseOk = 0x2001;
        private const ushort ResponseGeneralError = 0x2002;
        private const ushort ResponseOperationNotSupported = 0x2005;
        private const ushort ResponseParameterNotSupported = 0x2006;

        public Dictionary<uint, int> Propcases = new Dictionary<uint, int>();
        public int LensPosition;
        public int BatteryLevel = 100;
        public bool Connected = true;

        // returns 0 on a PTP error response, with its code in responseCode;
        // responseParams, where given, takes five response parameters
        public int PtpAction(int dataPhase, ushort opCode,
            uint[] parameters, uint paramCount, byte[] data, uint dataSize,
            out ushort responseCode, IntPtr responseParams, IntPtr dataOut, uint dataOutSize)
        {
            int[] rsp = new int[5];
            responseCode = Answer(opCode, parameters, rsp);

            if (responseParams != IntPtr.Zero)
            {
                Marshal.Copy(rsp, 0, responseParams, rsp.Length);
            }

            return responseCode == ResponseOk ? 1 : 0;
        }

        private ushort Answer(ushort opCode, uint[] parameters, int[] rsp)
        {
            if (!Connected)
            {
                return ResponseGeneralError;
            }

            if (opCode != 0x9999)
            {
                return ResponseOperationNotSupported;
            }

            switch (parameters[0])
            {
                case CamBase.ReadPropcaseCmd:
                    int val;
                    Propcases.TryGetValue(parameters[1], out val);
                    rsp[0] = val;
                    break;
                case CamBase.WritePropcaseCmd:
                    Propcases[parameters[1]] = (int)parameters[2];
                    break;
                case CamBase.GetZoomCmd:
                    rsp[0] = LensPosition;
                    break;
                case CamBase.SetZoomCmd:
                    LensPosition = (int)parameters[1];
                    break;
                case CamBase.GetBatteryLevelCmd:
                    rsp[0] = BatteryLevel;
                    break;
                default:
                    return ResponseParameterNotSupported;
            }

            return ResponseOk;
        }
    }
}
