/*
 * Checks each of the three drivers against a CameraConnection whose propcases, lens position and
 * battery level the test sets directly. It then reads what the driver wrote back from the same
 * object. The theories pin down per-model differences: propcase numbers, the zoom limit, the raw
 * shooting-mode values and which models list flash compensation choices.
 */
using Mars.Common;
using Xunit;

namespace Mars.quariVia.Ps.Camera.Tests
{
    public class Sx4x0Tests
    {
        /// <summary>
        /// Builds a driver with its model's initial parameters over the given connection.
        /// </summary>
        private static CamBase Create(string model, CameraConnection camera)
        {
            CameraInfo info = new CameraInfo(camera);

            // Any other name, SX420 included, gives an SX420 driver.
            switch (model)
            {
                case "SX400":
                    return new SX400(info, SX400.InitLocParams());
                case "SX410":
                    return new SX410(info, SX410.InitLocParams());
                default:
                    return new SX420(info, SX420.InitLocParams());
            }
        }

        [Theory]
        [InlineData("SX400", 126, "ExpOnly", "Large (4608x3456)", 0)]
        [InlineData("SX410", 121, "ExpAndFlash", "Large (5152x3864)", 13)]
        [InlineData("SX420", 124, "ExpAndFlash", "Large (5152x3864)", 13)]
        public void InitLocParamsListsTheModelsChoices(string model, int maxZoom, string level, string large, int flashComps)
        {
            ParametersData pd = Create(model, new CameraConnection()).Parameters;

            // SX400 lists no flash compensation choices and supports exposure only. SX410 and
            // SX420 list 13 choices and support flash too. All three share the four flash power
            // choices.
            Assert.Equal(maxZoom, pd.MaxZoom);
            Assert.Equal(level, pd.ManualExpositionType.ToString());
            Assert.Equal(large, pd.ResolutionList[0].Key);
            Assert.Equal(flashComps, pd.FlashCompList.Count);
            Assert.Equal(new[] { "Auto", "Low", "Medium", "High" }, pd.FlashPowerList.ConvertAll(p => p.Key));
            Assert.Equal(new[] { 0, 1, 2, 3 }, pd.FlashPowerList.ConvertAll(p => p.Value));
        }

        [Theory]
        [InlineData("SX400", 149, 49, 121, 141)]
        [InlineData("SX410", 149, 49, 121, 141)]
        [InlineData("SX420", 157, 55, 0x81, 0x95)]
        public void LoadParamsReadsTheModelsPropcases(string model, uint isoNum, uint shootingModeNum, uint flashAdjustNum, uint flashOutputNum)
        {
            CameraConnection camera = new CameraConnection();
            // Flash adjust 1 with output 1 must load as power 2, and 0x8005 must load as PROGRAM
            // on every model.
            camera.Propcases[isoNum] = 400;
            camera.Propcases[shootingModeNum] = 0x8005;
            camera.Propcases[flashAdjustNum] = 1;
            camera.Propcases[flashOutputNum] = 1;
            camera.LensPosition = 60;
            camera.BatteryLevel = 75;
            CamBase cam = Create(model, camera);

            cam.loadParams();

            Assert.Equal(400, cam.Parameters.ISOSpeed_Camera);
            Assert.Equal(60, cam.Parameters.Zoom_Camera);
            Assert.Equal(75, cam.Parameters.BatteryLevel_Camera);
            Assert.Equal(2, cam.Parameters.FlashPower_Camera);
            Assert.Equal(ParametersData.ShootingMode.PROGRAM, cam.Parameters.ShootingMode_Camera);
        }

        [Theory]
        [InlineData("SX400", 49, 0x8241, "AUTO")]
        [InlineData("SX410", 49, 0x8000, "AUTO")]
        [InlineData("SX420", 55, 0x8005, "PROGRAM")]
        [InlineData("SX410", 49, 0x8241, "UNKNOWN")]
        [InlineData("SX420", 55, 0x8241, "UNKNOWN")]
        public void UpdateParamsRefreshesZoomBatteryAndShootingMode(string model, uint shootingModeNum, int modeValue, string mode)
        {
            CameraConnection camera = new CameraConnection();
            CamBase cam = Create(model, camera);
            // loadParams runs before the camera's values change, so the asserts show updateParams
            // picking up the new values rather than those from the first load.
            cam.loadParams();
            camera.Propcases[shootingModeNum] = modeValue;
            camera.LensPosition = 30;
            camera.BatteryLevel = 50;

            cam.updateParams();

            // The same raw value 0x8241 reads as AUTO on SX400 but as UNKNOWN on SX410 and SX420.
            Assert.Equal(mode, cam.Parameters.ShootingMode_Camera.ToString());
            Assert.Equal(30, cam.Parameters.Zoom_Camera);
            Assert.Equal(50, cam.Parameters.BatteryLevel_Camera);
        }

        [Theory]
        [InlineData("SX400", 149, 210, 107, 219, 216)]
        [InlineData("SX410", 149, 107, 210, 219, 216)]
        [InlineData("SX420", 157, 115, 218, 224, 227)]
        public void SetParamWritesTheModelsPropcase(string model, uint isoNum, uint expCompNum, uint expCompNum2, uint redEyeCorrNum, uint redEyeLampNum)
        {
            CameraConnection camera = new CameraConnection();
            CamBase cam = Create(model, camera);
            cam.Parameters.ISOSpeed_Camera = 800;
            // -64 checks that a negative value survives the uint cast in writePropety.
            cam.Parameters.ExpComp_Camera = -64;
            cam.Parameters.RedEyeCorr_Camera = 1;
            cam.Parameters.RedEyeLamp_Camera = 0;

            cam.setParam(ParametersData.ParametersId.ISOSpeed_id);
            cam.setParam(ParametersData.ParametersId.ExpComp_id);
            cam.setParam(ParametersData.ParametersId.RedEyeComp_id);
            cam.setParam(ParametersData.ParametersId.RedEyeLamp_id);

            Assert.Equal(800, camera.Propcases[isoNum]);
            // Exposure compensation goes into two propcases. SX400 and SX410 use the same pair, so
            // for them the order of the two columns does not matter.
            Assert.Equal(-64, camera.Propcases[expCompNum]);
            Assert.Equal(-64, camera.Propcases[expCompNum2]);
            // RedEyeComp_id writes the value kept in RedEyeCorr_Camera.
            Assert.Equal(1, camera.Propcases[redEyeCorrNum]);
            Assert.Equal(0, camera.Propcases[redEyeLampNum]);
        }

        [Theory]
        [InlineData("SX400")]
        [InlineData("SX410")]
        [InlineData("SX420")]
        public void RefusedCallsEndInCamException(string model)
        {
            CameraConnection camera = new CameraConnection();
            CamBase cam = Create(model, camera);
            // A disconnected camera answers every call with a general error, which runContFunc
            // turns into a CamException.
            camera.Connected = false;

            Assert.Throws<CamException>(() => cam.setParam(ParametersData.ParametersId.ISOSpeed_id));
            Assert.Throws<CamException>(() => cam.setParam(ParametersData.ParametersId.Zoom_id));
            // loadParams fails too, so reads are covered as well as writes.
            Assert.Throws<CamException>(() => cam.loadParams());
        }

        [Theory]
        [InlineData("SX400", 126)]
        [InlineData("SX410", 121)]
        [InlineData("SX420", 124)]
        public void SetZoomMovesTheLensAndGetZoomStopsAtMaxZoom(string model, int maxZoom)
        {
            CameraConnection camera = new CameraConnection();
            CamBase cam = Create(model, camera);
            cam.Parameters.Zoom_Camera = 60;

            // Zoom_id sends the lens position taken from Zoom_Camera.
            cam.setParam(ParametersData.ParametersId.Zoom_id);

            Assert.Equal(60, camera.LensPosition);
            Assert.Equal(60, cam.getZoom());

            // A lens reported past the limit, for example 126 + 20 = 146 on SX400, is read back as
            // MaxZoom.
            camera.LensPosition = maxZoom + 20;
            Assert.Equal(maxZoom, cam.getZoom());
        }

        [Theory]
        [InlineData("SX400", 121, 141)]
        [InlineData("SX410", 121, 141)]
        [InlineData("SX420", 0x81, 0x95)]
        public void FlashPowerGoesIntoTheTwoFlashPropcases(string model, uint flashAdjustNum, uint flashOutputNum)
        {
            CameraConnection camera = new CameraConnection();
            CamBase cam = Create(model, camera);

            // Power 3 is High: adjust mode 1 and manual output 2. Loading it back gives 3 again.
            cam.Parameters.FlashPower_Camera = 3;
            cam.setParam(ParametersData.ParametersId.FlashPower_id);
            Assert.Equal(1, camera.Propcases[flashAdjustNum]);
            Assert.Equal(2, camera.Propcases[flashOutputNum]);
            cam.loadParams();
            Assert.Equal(3, cam.Parameters.FlashPower_Camera);

            // Switching back to Auto clears only the adjust mode. The output propcase still holds
            // 2, yet loading gives 0.
            cam.Parameters.FlashPower_Camera = 0;
            cam.setParam(ParametersData.ParametersId.FlashPower_id);
            Assert.Equal(0, camera.Propcases[flashAdjustNum]);
            cam.loadParams();
            Assert.Equal(0, cam.Parameters.FlashPower_Camera);
        }
    }
}
