/*
 * Holds one camera's settings: for each setting a list of its named choices and an integer field
 * with the value read from or written to the camera. It also holds the zoom limit and the manual
 * exposure level. Drivers fill the lists and fields. The example program finds the fields by name,
 * so the List and _Camera names must stay in step.
 */
using System.Collections.Generic;

namespace Mars.quariVia.Ps.Camera
{
    // the choices of one setting, in the order they were added
    class ParametersList : List<KeyValuePair<string, int>>
    {
        /// <summary>
        /// Duplicates are kept and order is preserved; the tests read index 0 of the resolution
        /// list as the largest size.
        /// </summary>
        public void AddParameter(string name, int value)
        {
            Add(new KeyValuePair<string, int>(name, value));
        }
    }

    class ParametersData
    {
        public enum ManualExpositionSupportLevel
        {
            ExpOnly,
            ExpAndFlash
        }

        public enum ShootingMode
        {
            AUTO,
            PROGRAM,
            UNKNOWN
        }

        public enum ParametersId
        {
            Zoom_id,
            MeteringType_id,
            Resolution_id,
            ImageQuality_id,
            WhiteBalance_id,
            ISOSpeed_id,
            FocusingZone_id,
            FlashMode_id,
            ExpComp_id,
            FlashComp_id,
            /// <summary>
            /// The matching field is named RedEyeCorr, not RedEyeComp, so code that maps ids to
            /// field names needs a special case for this id.
            /// </summary>
            RedEyeComp_id,
            RedEyeLamp_id,
            FlashPower_id
        }

        public ParametersList MeteringTypeList = new ParametersList();
        public ParametersList ResolutionList = new ParametersList();
        public ParametersList ImageQualityList = new ParametersList();
        public ParametersList WhiteBalanceList = new ParametersList();
        public ParametersList ISOSpeedList = new ParametersList();
        public ParametersList FocusingZoneList = new ParametersList();
        public ParametersList FlashModeList = new ParametersList();
        public ParametersList ExpCompList = new ParametersList();
        public ParametersList FlashCompList = new ParametersList();
        public ParametersList RedEyeCorrList = new ParametersList();
        public ParametersList RedEyeLampList = new ParametersList();
        public ParametersList FlashPowerList = new ParametersList();

        public int MaxZoom;
        public ManualExpositionSupportLevel ManualExpositionType;

        // the values read from the camera, or to be written to it
        public int Zoom_Camera;
        public int MeteringType_Camera;
        public int Resolution_Camera;
        public int ImageQuality_Camera;
        public int WhiteBalance_Camera;
        public int ISOSpeed_Camera;
        public int FocusingZone_Camera;
        public int FlashMode_Camera;
        public int ExpComp_Camera;
        public int FlashComp_Camera;
        public int RedEyeCorr_Camera;
        public int RedEyeLamp_Camera;
        public int BatteryLevel_Camera;
        /// <summary>
        /// 0 means Auto; otherwise it is the manual flash output plus 1, matching the choices 0 to
        /// 3 listed as Auto, Low, Medium and High.
        /// </summary>
        public int FlashPower_Camera;
        public ShootingMode ShootingMode_Camera;
    }
}
