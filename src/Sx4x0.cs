/*
 * Per-model camera drivers for three closely related models, each subclassing CamBase and
 * differing mainly in property numbers, option tables and zoom limit. A static InitLocParams
 * builds the option lists (display label plus raw camera value) and limits that a ParametersData
 * instance starts with. loadParams reads every property from the camera into that ParametersData,
 * and updateParams reuses the base refresh before re-deriving the shooting mode. setParam goes the
 * other way: it picks a property number and the value already stored in Parameters, then writes it
 * through setParamLow. Because setParam reads from Parameters, callers must store the new value
 * there before asking for it to be applied.
 */
using System;
using Mars.Common.Logging;
using Mars.Common;

namespace Mars.quariVia.Ps.Camera
{
    /// <summary>
    /// Driver for the SX400; the constants below are the camera property numbers this model reads
    /// and writes through readPropety and setParamLow.
    /// </summary>
    class SX400 : CamBase
    {
        private const int meteringTypeNum = 157;
        private const int resolutionNum = 221;
        private const int imageQualityNum = 57;
        private const int whiteBalanceNum = 271;
        private const int isoSpeedNum = 149;
        private const int focusingZoneNum = 6;
        private const int flashModeNum = 143;
        private const int expCompNum = 210;
        /// <summary>
        /// Second exposure compensation property; setParam writes the same value here right after
        /// writing expCompNum, so both stay in step.
        /// </summary>
        private const int expCompNum2 = 107;
        /// <summary>
        /// Read only: updateShootingMode maps its raw value to a ShootingMode, and setParam never
        /// writes it.
        /// </summary>
        private const int shootingModeNum = 49;
        private const int redEyeCorrNum = 219;
        private const int redEyeLampNum = 216;

        /// <summary>
        /// All state lives in CamBase; the ParametersData passed in is normally the one built by
        /// InitLocParams.
        /// </summary>
        public SX400(CameraInfo info, ParametersData pd)
            : base(info, pd)
        {

        }

        /// <summary>
        /// Builds a fresh option table for this model; each AddParameter pairs the label shown to
        /// the user with the raw value sent to or read from the camera, so the numbers here must
        /// match what the camera accepts.
        /// </summary>
        public static ParametersData InitLocParams()
        {
            ParametersData param = new ParametersData();

            param.MeteringTypeList.AddParameter(
                "Evaluative", 0);
            param.MeteringTypeList.AddParameter(
                "Spot", 1);
            param.MeteringTypeList.AddParameter(
                "Center", 2);

            // Raw resolution codes are not contiguous (1 and 4 are absent), so an option's
            // position in the list is not its camera value.
            param.ResolutionList.AddParameter(
                "Large (4608x3456)", 0);
            param.ResolutionList.AddParameter(
                "Medium 1 (3264x2448)", 2);
            param.ResolutionList.AddParameter(
                "Medium 2 (2048x1536)", 3);
            param.ResolutionList.AddParameter(
                "Small (640x480)", 5);

            param.ImageQualityList.AddParameter(
                "Superfine", 0);
            param.ImageQualityList.AddParameter(
                "Fine", 1);


            // White balance codes also skip values (2 and 7), so the raw code must come from this
            // table rather than from an index.
            param.WhiteBalanceList.AddParameter(
                "Auto", 0);
            param.WhiteBalanceList.AddParameter(
                "Day Light", 1);
            param.WhiteBalanceList.AddParameter(
                "Cloudy", 3);
            param.WhiteBalanceList.AddParameter(
                "Tungsten", 4);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent", 5);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent H", 6);
            param.WhiteBalanceList.AddParameter(
                "Custom", 8);


            // For fixed ISO settings the raw value equals the ISO number itself, while 0 selects
            // Auto.
            param.ISOSpeedList.AddParameter(
                "Auto", 0);
            param.ISOSpeedList.AddParameter(
                "ISO 100", 100);
            param.ISOSpeedList.AddParameter(
                "ISO 200", 200);
            param.ISOSpeedList.AddParameter(
                "ISO 400", 400);
            param.ISOSpeedList.AddParameter(
                "ISO 800", 800);
            param.ISOSpeedList.AddParameter(
                "ISO 1600", 1600);

            param.FocusingZoneList.AddParameter(
                "Normal", 0);
            param.FocusingZoneList.AddParameter(
                "Macro", 1);
            param.FocusingZoneList.AddParameter(
                "Infinity", 3);

            param.FlashModeList.AddParameter(
                "Auto", 0);
            param.FlashModeList.AddParameter(
                "On", 1);
            param.FlashModeList.AddParameter(
                "Off", 2);


            // Thirteen labels in one-third stops from -2 to +2, ordered so that index 6 is "0".
            string[] exprvals = new string[] {
                "-2", "-1 (2/3)","-1 (1/3)", "-1", "-2/3", "-1/3", "0", 
                "+1/3", "+2/3", "+1", "+1 (1/3)", "+1 (2/3)", "+2"};

            // Raw value is (i - 6) * 32, i.e. 32 units per third of a stop: i = 6 gives 0, i = 9
            // ("+1") gives 96, i = 12 ("+2") gives 192.
            for (int i = 0; i < exprvals.Length; ++i )
            {
                // Negative steps are cast to ushort, so in an unchecked context i = 0 ("-2") gives
                // -192, which becomes 65344, and i = 5 ("-1/3") gives -32, which becomes 65504.
                param.ExpCompList.AddParameter(exprvals[i],
                    (ushort)((i - 6) * 32));
            }

            param.RedEyeCorrList.AddParameter(
                "Off", 0);
            param.RedEyeCorrList.AddParameter(
                "On", 1);

            param.RedEyeLampList.AddParameter(
                "Off", 0);
            param.RedEyeLampList.AddParameter(
                "On", 1);

            // Flash power is stored like the other lists, but setParam routes it through
            // SetFlashPower instead of setParamLow.
            param.FlashPowerList.AddParameter(
                "Auto", 0);
            param.FlashPowerList.AddParameter(
                "Low", 1);
            param.FlashPowerList.AddParameter(
                "Medium", 2);
            param.FlashPowerList.AddParameter(
                "High", 3);

            // Upper bound getZoom clamps to; any zoom the base class reports above this is
            // reported as 126.
            param.MaxZoom = 126;
            // Declares that this model allows manual exposure compensation only; unlike SX410 and
            // SX420, no FlashCompList is filled.
            param.ManualExpositionType = 
                ParametersData.ManualExpositionSupportLevel.ExpOnly;

            return param;
        }

        /// <summary>
        /// Pulls the current camera state into Parameters, one property read per setting, so it
        /// needs a working connection and makes many round trips.
        /// </summary>
        public override void loadParams()
        {
            // Zoom goes through the overridden getZoom, so the stored value is already clamped to
            // MaxZoom.
            Parameters.Zoom_Camera = getZoom();
            Parameters.MeteringType_Camera = readPropety(meteringTypeNum);
            Parameters.Resolution_Camera = readPropety(resolutionNum);
            Parameters.ImageQuality_Camera = readPropety(imageQualityNum);
            Parameters.WhiteBalance_Camera = readPropety(whiteBalanceNum);
            Parameters.ISOSpeed_Camera = readPropety(isoSpeedNum);
            Parameters.FocusingZone_Camera = readPropety(focusingZoneNum);
            Parameters.FlashMode_Camera = readPropety(flashModeNum);
            // Only the first exposure compensation property is read back; expCompNum2 is written
            // by setParam but not read.
            Parameters.ExpComp_Camera = readPropety(expCompNum);
            Parameters.RedEyeCorr_Camera = readPropety(redEyeCorrNum);
            Parameters.RedEyeLamp_Camera = readPropety(redEyeLampNum);
            // Battery level and flash power come from base helpers rather than a single property
            // read.
            Parameters.BatteryLevel_Camera = LoadBatteryLevel();
            Parameters.FlashPower_Camera = LoadFlashPower();
            // Shooting mode is derived last from its own property, after the table-backed settings
            // are in place.
            updateShootingMode();
        }

        /// <summary>
        /// Lets the base class refresh its share first, then re-derives the shooting mode, which
        /// the base refresh does not cover here.
        /// </summary>
        public override void updateParams()
        {
            base.updateParams();
            updateShootingMode();
        }

        /// <summary>
        /// Reads the raw shooting mode property and translates it to the shared enum, storing the
        /// result in Parameters.ShootingMode_Camera.
        /// </summary>
        protected void updateShootingMode()
        {
            int val = readPropety(shootingModeNum);
            ParametersData.ShootingMode mode;

            // Two raw codes, 0x8000 and 0x8241, both map to AUTO on this model; 0x8005 maps to
            // PROGRAM.
            switch (val)
            {
                case 0x8000:
                    mode = ParametersData.ShootingMode.AUTO;
                    break;
                case 0x8241:
                    mode = ParametersData.ShootingMode.AUTO;
                    break;
                case 0x8005:
                    mode = ParametersData.ShootingMode.PROGRAM;
                    break;
                // Any other raw code becomes UNKNOWN rather than throwing, so unrecognised modes
                // still leave a defined value.
                default:
                    mode = ParametersData.ShootingMode.UNKNOWN;
                    break;
            }

            Parameters.ShootingMode_Camera = mode;
        }

        /// <summary>
        /// Applies the value already held in Parameters for the given id to the camera; the caller
        /// updates Parameters first and then names which setting changed.
        /// </summary>
        public override void setParam(ParametersData.ParametersId id)
        {
            // Flash power is handled wholly by the base SetFlashPower and returns before the
            // property switch.
            if (id == ParametersData.ParametersId.FlashPower_id)
            {
                SetFlashPower();
                return;                
            }

            // prop and val are filled by the switch below and then written with one setParamLow
            // call.
            uint prop = 0;
            int val = 0;


            switch (id)
            {
                case ParametersData.ParametersId.FlashMode_id:
                    prop = flashModeNum;
                    val = Parameters.FlashMode_Camera;
                    break;
                case ParametersData.ParametersId.FocusingZone_id:
                    prop = focusingZoneNum;
                    val = Parameters.FocusingZone_Camera;
                    break;
                case ParametersData.ParametersId.ImageQuality_id:
                    prop = imageQualityNum;
                    val = Parameters.ImageQuality_Camera;
                    break;
                case ParametersData.ParametersId.ISOSpeed_id:
                    prop = isoSpeedNum;
                    val = Parameters.ISOSpeed_Camera;
                    break;
                case ParametersData.ParametersId.MeteringType_id:
                    prop = meteringTypeNum;
                    val = Parameters.MeteringType_Camera;
                    break;
                case ParametersData.ParametersId.Resolution_id:
                    prop = resolutionNum;
                    val = Parameters.Resolution_Camera;
                    break;
                case ParametersData.ParametersId.WhiteBalance_id:
                    prop = whiteBalanceNum;
                    val = Parameters.WhiteBalance_Camera;
                    break;
                // Zoom does not use a single property write; the base setZoomFromParam result is
                // run by runContFunc, and the method returns so setParamLow is skipped.
                case ParametersData.ParametersId.Zoom_id:

                    runContFunc(setZoomFromParam());

                    return;
                case ParametersData.ParametersId.ExpComp_id:
                    prop = expCompNum;
                    val = Parameters.ExpComp_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeComp_id:
                    prop = redEyeCorrNum;
                    val = Parameters.RedEyeCorr_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeLamp_id:
                    prop = redEyeLampNum;
                    val = Parameters.RedEyeLamp_Camera;
                    break;
            }

            // Logs the id and the raw value before the write, so a failed write still leaves a
            // trace of what was attempted.
            Log.DebugFormat("SX400 setParam: {0}, {1}", id, val);

            // The int value is reinterpreted as uint; for negative exposure values, e.g. -64, this
            // yields 4294967232.
            setParamLow(prop, (uint)val);

            // Exposure compensation is written twice, first to expCompNum and then to expCompNum2;
            // if the first write throws, the second is not attempted.
            if (id == ParametersData.ParametersId.ExpComp_id)
            {
                setParamLow(expCompNum2, (uint)val);
            }
        }

        /// <summary>
        /// Low-level property write: sends WritePropcaseCmd, the property number and the value as
        /// three command parameters through PtpAction, and throws CamException when the call
        /// reports failure.
        /// </summary>
        protected void setParamLow(uint param_id, uint val)
        {
            ushort nRspCode;
            // A 20-byte unmanaged buffer is handed to PtpAction for the call and released right
            // after it returns.
            IntPtr pWData = System.Runtime.InteropServices.Marshal.AllocHGlobal(20);
            // Parameter order matters: command first, then property number, then value.
            uint[] wparams = new uint[] { WritePropcaseCmd, param_id, val };

            // The third argument tells PtpAction how many entries of wparams to send; no data
            // buffer is passed in, since the null array has length 0.
            int rc = PtpAction(
                2, 0x9999,
                wparams, (uint)wparams.Length, null, 0,
                out nRspCode, pWData, IntPtr.Zero, 0);
            // Freed before the result is checked, so the buffer is released whether or not the
            // call reported success.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWData);

            // A zero return from PtpAction is treated as failure; the camera response code is put
            // in the exception message.
            if (rc == 0)
            {
                throw new CamException(string.Format("setParam failed: code - {0}", nRspCode));
            }
        }

        /// <summary>
        /// Clamps the zoom reported by the base class to Parameters.MaxZoom, so values above the
        /// configured limit never reach callers.
        /// </summary>
        public override int getZoom()
        {
            int zoom = base.getZoom();

            if (zoom > Parameters.MaxZoom)
            {
                zoom = Parameters.MaxZoom;
            }

            return zoom;
        }
    }

    /// <summary>
    /// Driver for the SX410; same flow as SX400, but with flash compensation support and a
    /// different set of property numbers.
    /// </summary>
    class SX410 : CamBase
    {
        private const int meteringTypeNum = 157;
        private const int resolutionNum = 221;
        private const int imageQualityNum = 57;
        private const int whiteBalanceNum = 271;
        private const int isoSpeedNum = 149;
        private const int focusingZoneNum = 6;
        private const int flashModeNum = 143;
        /// <summary>
        /// Flash compensation property, read in loadParams and written for FlashComp_id.
        /// </summary>
        private const int flashCompNum = 127;
        /// <summary>
        /// The two exposure compensation numbers are in the opposite order from SX400: here 107 is
        /// read and written first and 210 is the mirror.
        /// </summary>
        private const int expCompNum = 107;
        private const int expCompNum2 = 210;
        private const int shootingModeNum = 49;
        private const int redEyeCorrNum = 219;
        private const int redEyeLampNum = 216;

        /// <summary>
        /// Like SX400, all state is held by CamBase.
        /// </summary>
        public SX410(CameraInfo info, ParametersData pd)
            : base(info, pd)
        {

        }

        /// <summary>
        /// Builds the SX410 option table; besides larger resolutions it adds a "Normal" image
        /// quality and a flash compensation list.
        /// </summary>
        public static ParametersData InitLocParams()
        {
            ParametersData param = new ParametersData();

            param.MeteringTypeList.AddParameter(
                "Evaluative", 0);
            param.MeteringTypeList.AddParameter(
                "Spot", 1);
            param.MeteringTypeList.AddParameter(
                "Center", 2);

            // Same raw codes as SX400 (0, 2, 3, 5) but paired with different pixel sizes, so only
            // the labels differ.
            param.ResolutionList.AddParameter(
                "Large (5152x3864)", 0);
            param.ResolutionList.AddParameter(
                "Medium 1 (3648x2736)", 2);
            param.ResolutionList.AddParameter(
                "Medium 2 (2048x1536)", 3);
            param.ResolutionList.AddParameter(
                "Small (640x480)", 5);

            param.ImageQualityList.AddParameter(
                "Superfine", 0);
            param.ImageQualityList.AddParameter(
                "Fine", 1);
            // Third image quality option, raw value 2, not offered by SX400.
            param.ImageQualityList.AddParameter(
                "Normal", 2);


            param.WhiteBalanceList.AddParameter(
                "Auto", 0);
            param.WhiteBalanceList.AddParameter(
                "Day Light", 1);
            param.WhiteBalanceList.AddParameter(
                "Cloudy", 3);
            param.WhiteBalanceList.AddParameter(
                "Tungsten", 4);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent", 5);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent H", 6);
            param.WhiteBalanceList.AddParameter(
                "Custom", 8);


            param.ISOSpeedList.AddParameter(
                "Auto", 0);
            param.ISOSpeedList.AddParameter(
                "ISO 100", 100);
            param.ISOSpeedList.AddParameter(
                "ISO 200", 200);
            param.ISOSpeedList.AddParameter(
                "ISO 400", 400);
            param.ISOSpeedList.AddParameter(
                "ISO 800", 800);
            param.ISOSpeedList.AddParameter(
                "ISO 1600", 1600);

            param.FocusingZoneList.AddParameter(
                "Normal", 0);
            param.FocusingZoneList.AddParameter(
                "Macro", 1);
            param.FocusingZoneList.AddParameter(
                "Infinity", 3);

            param.FlashModeList.AddParameter(
                "Auto", 0);
            param.FlashModeList.AddParameter(
                "On", 1);
            param.FlashModeList.AddParameter(
                "Off", 2);

            param.FlashPowerList.AddParameter(
                "Auto", 0);
            param.FlashPowerList.AddParameter(
                "Low", 1);
            param.FlashPowerList.AddParameter(
                "Medium", 2);
            param.FlashPowerList.AddParameter(
                "High", 3);


            string[] exprvals = new string[] {
                "-2", "-1 (2/3)","-1 (1/3)", "-1", "-2/3", "-1/3", "0", 
                "+1/3", "+2/3", "+1", "+1 (1/3)", "+1 (2/3)", "+2"};

            // Exposure and flash compensation share the same labels and raw values, (i - 6) * 32,
            // kept as plain int: i = 0 gives -192, i = 12 gives 192.
            for (int i = 0; i < exprvals.Length; ++i)
            {
                param.ExpCompList.AddParameter(exprvals[i],
                    (i - 6) * 32);
                param.FlashCompList.AddParameter(exprvals[i],
                    (i - 6) * 32);
            }

            param.RedEyeCorrList.AddParameter(
                "Off", 0);
            param.RedEyeCorrList.AddParameter(
                "On", 1);

            param.RedEyeLampList.AddParameter(
                "Off", 0);
            param.RedEyeLampList.AddParameter(
                "On", 1);

            // Zoom limit for this model, used by getZoom to clamp base results.
            param.MaxZoom = 121;
            // ExpAndFlash tells consumers that flash compensation can be set too, matching the
            // FlashCompList filled above.
            param.ManualExpositionType = 
                ParametersData.ManualExpositionSupportLevel.ExpAndFlash;

            return param;
        }

        /// <summary>
        /// Same read sequence as SX400, with the flash compensation property added after exposure
        /// compensation.
        /// </summary>
        public override void loadParams()
        {
            Parameters.Zoom_Camera = getZoom();
            Parameters.MeteringType_Camera = readPropety(meteringTypeNum);
            Parameters.Resolution_Camera = readPropety(resolutionNum);
            Parameters.ImageQuality_Camera = readPropety(imageQualityNum);
            Parameters.WhiteBalance_Camera = readPropety(whiteBalanceNum);
            Parameters.ISOSpeed_Camera = readPropety(isoSpeedNum);
            Parameters.FocusingZone_Camera = readPropety(focusingZoneNum);
            Parameters.FlashMode_Camera = readPropety(flashModeNum);
            Parameters.ExpComp_Camera = readPropety(expCompNum);
            // Fills FlashComp_Camera so setParam's FlashComp_id branch has a current value to
            // write back.
            Parameters.FlashComp_Camera = readPropety(flashCompNum);
            Parameters.RedEyeCorr_Camera = readPropety(redEyeCorrNum);
            Parameters.RedEyeLamp_Camera = readPropety(redEyeLampNum);
            Parameters.BatteryLevel_Camera = LoadBatteryLevel();
            Parameters.FlashPower_Camera = LoadFlashPower();
            updateShootingMode();
        }

        /// <summary>
        /// Base refresh first, then the model-specific shooting mode.
        /// </summary>
        public override void updateParams()
        {
            base.updateParams();
            updateShootingMode();
        }

        /// <summary>
        /// Same translation as SX400 except that only 0x8000 maps to AUTO here.
        /// </summary>
        protected void updateShootingMode()
        {
            int val = readPropety(shootingModeNum);
            ParametersData.ShootingMode mode;

            // 0x8241, treated as AUTO on SX400, falls to UNKNOWN on this model.
            switch (val)
            {
                case 0x8000:
                    mode = ParametersData.ShootingMode.AUTO;
                    break;
                case 0x8005:
                    mode = ParametersData.ShootingMode.PROGRAM;
                    break;
                default:
                    mode = ParametersData.ShootingMode.UNKNOWN;
                    break;
            }

            Parameters.ShootingMode_Camera = mode;
        }

        /// <summary>
        /// Same dispatch as SX400, plus a FlashComp_id branch; the value written always comes from
        /// Parameters, not from an argument.
        /// </summary>
        public override void setParam(ParametersData.ParametersId id)
        {
            if (id == ParametersData.ParametersId.FlashPower_id)
            {
                SetFlashPower();
                return;                
            }

            uint prop = 0;
            int val = 0;


            switch (id)
            {
                case ParametersData.ParametersId.FlashMode_id:
                    prop = flashModeNum;
                    val = Parameters.FlashMode_Camera;
                    break;
                case ParametersData.ParametersId.FocusingZone_id:
                    prop = focusingZoneNum;
                    val = Parameters.FocusingZone_Camera;
                    break;
                case ParametersData.ParametersId.ImageQuality_id:
                    prop = imageQualityNum;
                    val = Parameters.ImageQuality_Camera;
                    break;
                case ParametersData.ParametersId.ISOSpeed_id:
                    prop = isoSpeedNum;
                    val = Parameters.ISOSpeed_Camera;
                    break;
                case ParametersData.ParametersId.MeteringType_id:
                    prop = meteringTypeNum;
                    val = Parameters.MeteringType_Camera;
                    break;
                case ParametersData.ParametersId.Resolution_id:
                    prop = resolutionNum;
                    val = Parameters.Resolution_Camera;
                    break;
                case ParametersData.ParametersId.WhiteBalance_id:
                    prop = whiteBalanceNum;
                    val = Parameters.WhiteBalance_Camera;
                    break;
                // Zoom is applied through runContFunc and returns early, skipping the log and the
                // property write.
                case ParametersData.ParametersId.Zoom_id:

                    runContFunc(setZoomFromParam());

                    return;
                case ParametersData.ParametersId.ExpComp_id:
                    prop = expCompNum;
                    val = Parameters.ExpComp_Camera;
                    break;
                // Flash compensation is written once; unlike exposure compensation it has no
                // mirror property.
                case ParametersData.ParametersId.FlashComp_id:
                    prop = flashCompNum;
                    val = Parameters.FlashComp_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeComp_id:
                    prop = redEyeCorrNum;
                    val = Parameters.RedEyeCorr_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeLamp_id:
                    prop = redEyeLampNum;
                    val = Parameters.RedEyeLamp_Camera;
                    break;
            }

            Log.DebugFormat("SX410 setParam: {0}, {1}", id, val);

            // Negative compensation values become large uint values through this cast, e.g. -32
            // becomes 4294967264.
            setParamLow(prop, (uint)val);

            // Mirrors exposure compensation into expCompNum2 after the main write succeeds.
            if (id == ParametersData.ParametersId.ExpComp_id)
            {
                setParamLow(expCompNum2, (uint)val);
            }
        }

        /// <summary>
        /// Same PtpAction write as in SX400: command, property number, value; throws CamException
        /// when the return code is zero.
        /// </summary>
        protected void setParamLow(uint param_id, uint val)
        {
            ushort nRspCode;
            IntPtr pWData = System.Runtime.InteropServices.Marshal.AllocHGlobal(20);
            uint[] wparams = new uint[] { WritePropcaseCmd, param_id, val };

            int rc = PtpAction(
                2, 0x9999,
                wparams, (uint)wparams.Length, null, 0,
                out nRspCode, pWData, IntPtr.Zero, 0);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWData);

            if (rc == 0)
            {
                throw new CamException(string.Format("setParam failed: code - {0}", nRspCode));
            }
        }

        /// <summary>
        /// Clamps the base zoom to MaxZoom, 121 for this model.
        /// </summary>
        public override int getZoom()
        {
            int zoom = base.getZoom();

            if (zoom > Parameters.MaxZoom)
            {
                zoom = Parameters.MaxZoom;
            }

            return zoom;
        }
    }

    /// <summary>
    /// Driver for the SX420; shares SX410's option tables, but every property number except
    /// focusing zone is shifted and flash power uses its own property numbers.
    /// </summary>
    class SX420 : CamBase
    {
        /// <summary>
        /// These numbers are not interchangeable with SX410's even where the setting is the same;
        /// each write goes to the number listed here.
        /// </summary>
        private const int meteringTypeNum = 165;
        private const int resolutionNum = 229;
        private const int imageQualityNum = 64;
        private const int whiteBalanceNum = 281;
        private const int isoSpeedNum = 157;
        /// <summary>
        /// Focusing zone keeps property number 6, the one value shared by all three models.
        /// </summary>
        private const int focusingZoneNum = 6;
        private const int flashModeNum = 151;
        private const int flashCompNum = 135;
        private const int expCompNum = 115;
        private const int expCompNum2 = 218;
        private const int shootingModeNum = 55;
        private const int redEyeCorrNum = 224;
        /// <summary>
        /// Red-eye lamp (227) is numbered above red-eye correction (224) here, the reverse of the
        /// other two models.
        /// </summary>
        private const int redEyeLampNum = 227;

        /// <summary>
        /// As with the other models, construction only forwards to CamBase.
        /// </summary>
        public SX420(CameraInfo info, ParametersData pd)
            : base(info, pd)
        {

        }

        /// <summary>
        /// Same option layout as SX410, except that the Custom white balance uses raw value 9.
        /// </summary>
        public static ParametersData InitLocParams()
        {
            ParametersData param = new ParametersData();

            param.MeteringTypeList.AddParameter(
                "Evaluative", 0);
            param.MeteringTypeList.AddParameter(
                "Spot", 1);
            param.MeteringTypeList.AddParameter(
                "Center", 2);

            param.ResolutionList.AddParameter(
                "Large (5152x3864)", 0);
            param.ResolutionList.AddParameter(
                "Medium 1 (3648x2736)", 2);
            param.ResolutionList.AddParameter(
                "Medium 2 (2048x1536)", 3);
            param.ResolutionList.AddParameter(
                "Small (640x480)", 5);

            param.ImageQualityList.AddParameter(
                "Superfine", 0);
            param.ImageQualityList.AddParameter(
                "Fine", 1);
            param.ImageQualityList.AddParameter(
                "Normal", 2);


            param.WhiteBalanceList.AddParameter(
                "Auto", 0);
            param.WhiteBalanceList.AddParameter(
                "Day Light", 1);
            param.WhiteBalanceList.AddParameter(
                "Cloudy", 3);
            param.WhiteBalanceList.AddParameter(
                "Tungsten", 4);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent", 5);
            param.WhiteBalanceList.AddParameter(
                "Fluorescent H", 6);
            // Custom white balance is raw value 9 on this model, not 8, so the table cannot be
            // shared with the other two as is.
            param.WhiteBalanceList.AddParameter(
                "Custom", 9);


            param.ISOSpeedList.AddParameter(
                "Auto", 0);
            param.ISOSpeedList.AddParameter(
                "ISO 100", 100);
            param.ISOSpeedList.AddParameter(
                "ISO 200", 200);
            param.ISOSpeedList.AddParameter(
                "ISO 400", 400);
            param.ISOSpeedList.AddParameter(
                "ISO 800", 800);
            param.ISOSpeedList.AddParameter(
                "ISO 1600", 1600);

            param.FocusingZoneList.AddParameter(
                "Normal", 0);
            param.FocusingZoneList.AddParameter(
                "Macro", 1);
            param.FocusingZoneList.AddParameter(
                "Infinity", 3);

            param.FlashModeList.AddParameter(
                "Auto", 0);
            param.FlashModeList.AddParameter(
                "On", 1);
            param.FlashModeList.AddParameter(
                "Off", 2);

            param.FlashPowerList.AddParameter(
                "Auto", 0);
            param.FlashPowerList.AddParameter(
                "Low", 1);
            param.FlashPowerList.AddParameter(
                "Medium", 2);
            param.FlashPowerList.AddParameter(
                "High", 3);


            string[] exprvals = new string[] {
                "-2", "-1 (2/3)","-1 (1/3)", "-1", "-2/3", "-1/3", "0", 
                "+1/3", "+2/3", "+1", "+1 (1/3)", "+1 (2/3)", "+2"};

            // Fills both compensation lists with (i - 6) * 32, e.g. "-1" at i = 3 gives -96 and
            // "+1 (2/3)" at i = 11 gives 160.
            for (int i = 0; i < exprvals.Length; ++i)
            {
                param.ExpCompList.AddParameter(exprvals[i],
                    (i - 6) * 32);
                param.FlashCompList.AddParameter(exprvals[i],
                    (i - 6) * 32);
            }

            param.RedEyeCorrList.AddParameter(
                "Off", 0);
            param.RedEyeCorrList.AddParameter(
                "On", 1);

            param.RedEyeLampList.AddParameter(
                "Off", 0);
            param.RedEyeLampList.AddParameter(
                "On", 1);

            // Clamp limit for getZoom on this model.
            param.MaxZoom = 124;
            param.ManualExpositionType =
                ParametersData.ManualExpositionSupportLevel.ExpAndFlash;

            return param;
        }

        /// <summary>
        /// Same read order as SX410, using this model's property numbers.
        /// </summary>
        public override void loadParams()
        {
            Parameters.Zoom_Camera = getZoom();
            Parameters.MeteringType_Camera = readPropety(meteringTypeNum);
            Parameters.Resolution_Camera = readPropety(resolutionNum);
            Parameters.ImageQuality_Camera = readPropety(imageQualityNum);
            Parameters.WhiteBalance_Camera = readPropety(whiteBalanceNum);
            Parameters.ISOSpeed_Camera = readPropety(isoSpeedNum);
            Parameters.FocusingZone_Camera = readPropety(focusingZoneNum);
            Parameters.FlashMode_Camera = readPropety(flashModeNum);
            Parameters.ExpComp_Camera = readPropety(expCompNum);
            Parameters.FlashComp_Camera = readPropety(flashCompNum);
            Parameters.RedEyeCorr_Camera = readPropety(redEyeCorrNum);
            Parameters.RedEyeLamp_Camera = readPropety(redEyeLampNum);
            Parameters.BatteryLevel_Camera = LoadBatteryLevel();
            // LoadFlashPower is a base helper; on this model it can use the numbers supplied by
            // the GetFlashPowerPropNums override below.
            Parameters.FlashPower_Camera = LoadFlashPower();
            updateShootingMode();
        }

        /// <summary>
        /// Supplies this model's property numbers for flash adjust mode and manual flash output to
        /// the base flash power code; the other two models do not override it.
        /// </summary>
        protected override void GetFlashPowerPropNums(out uint flashAdjustMode, out uint flashManualOutput)
        {
            // Both values are plain property numbers returned through out parameters, with no
            // camera call made here.
            flashAdjustMode = 0x81;
            flashManualOutput = 0x95;
        }

        /// <summary>
        /// Base refresh, then shooting mode, as in the other models.
        /// </summary>
        public override void updateParams()
        {
            base.updateParams();
            updateShootingMode();
        }

        /// <summary>
        /// Maps 0x8000 to AUTO and 0x8005 to PROGRAM; every other raw value becomes UNKNOWN.
        /// </summary>
        protected void updateShootingMode()
        {
            int val = readPropety(shootingModeNum);
            ParametersData.ShootingMode mode;

            switch (val)
            {
                case 0x8000:
                    mode = ParametersData.ShootingMode.AUTO;
                    break;
                case 0x8005:
                    mode = ParametersData.ShootingMode.PROGRAM;
                    break;
                default:
                    mode = ParametersData.ShootingMode.UNKNOWN;
                    break;
            }

            Parameters.ShootingMode_Camera = mode;
        }

        /// <summary>
        /// Same dispatch as SX410: flash power goes through SetFlashPower, zoom through
        /// runContFunc, and the rest through one setParamLow write.
        /// </summary>
        public override void setParam(ParametersData.ParametersId id)
        {
            if (id == ParametersData.ParametersId.FlashPower_id)
            {
                SetFlashPower();
                return;
            }

            uint prop = 0;
            int val = 0;


            switch (id)
            {
                case ParametersData.ParametersId.FlashMode_id:
                    prop = flashModeNum;
                    val = Parameters.FlashMode_Camera;
                    break;
                case ParametersData.ParametersId.FocusingZone_id:
                    prop = focusingZoneNum;
                    val = Parameters.FocusingZone_Camera;
                    break;
                case ParametersData.ParametersId.ImageQuality_id:
                    prop = imageQualityNum;
                    val = Parameters.ImageQuality_Camera;
                    break;
                case ParametersData.ParametersId.ISOSpeed_id:
                    prop = isoSpeedNum;
                    val = Parameters.ISOSpeed_Camera;
                    break;
                case ParametersData.ParametersId.MeteringType_id:
                    prop = meteringTypeNum;
                    val = Parameters.MeteringType_Camera;
                    break;
                case ParametersData.ParametersId.Resolution_id:
                    prop = resolutionNum;
                    val = Parameters.Resolution_Camera;
                    break;
                case ParametersData.ParametersId.WhiteBalance_id:
                    prop = whiteBalanceNum;
                    val = Parameters.WhiteBalance_Camera;
                    break;
                // Zoom returns right after runContFunc, so no debug line is logged for it.
                case ParametersData.ParametersId.Zoom_id:

                    runContFunc(setZoomFromParam());

                    return;
                case ParametersData.ParametersId.ExpComp_id:
                    prop = expCompNum;
                    val = Parameters.ExpComp_Camera;
                    break;
                case ParametersData.ParametersId.FlashComp_id:
                    prop = flashCompNum;
                    val = Parameters.FlashComp_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeComp_id:
                    prop = redEyeCorrNum;
                    val = Parameters.RedEyeCorr_Camera;
                    break;
                case ParametersData.ParametersId.RedEyeLamp_id:
                    prop = redEyeLampNum;
                    val = Parameters.RedEyeLamp_Camera;
                    break;
            }

            Log.DebugFormat("SX420 setParam: {0}, {1}", id, val);

            setParamLow(prop, (uint)val);

            // Exposure compensation is also written to expCompNum2 (218), after the main write to
            // 115.
            if (id == ParametersData.ParametersId.ExpComp_id)
            {
                setParamLow(expCompNum2, (uint)val);
            }
        }

        /// <summary>
        /// Same low-level write as the other models; the buffer is freed before the return code is
        /// checked, so no early exit skips the release.
        /// </summary>
        protected void setParamLow(uint param_id, uint val)
        {
            ushort nRspCode;
            IntPtr pWData = System.Runtime.InteropServices.Marshal.AllocHGlobal(20);
            uint[] wparams = new uint[] { WritePropcaseCmd, param_id, val };

            int rc = PtpAction(
                2, 0x9999,
                wparams, (uint)wparams.Length, null, 0,
                out nRspCode, pWData, IntPtr.Zero, 0);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWData);

            if (rc == 0)
            {
                throw new CamException(string.Format("setParam failed: code - {0}", nRspCode));
            }
        }

        /// <summary>
        /// Caps the base zoom at MaxZoom (124); lower values pass through unchanged.
        /// </summary>
        public override int getZoom()
        {
            int zoom = base.getZoom();

            if (zoom > Parameters.MaxZoom)
            {
                zoom = Parameters.MaxZoom;
            }

            return zoom;
        }
    }
}
