/*
 * Picks a camera model from the first argument, turns the remaining SETTING=VALUE arguments into
 * parameter ids and integers, and writes each value through that model's driver. It loads the
 * camera's parameters before writing, so any setting not given still holds the camera's value.
 * Afterwards it refreshes and reloads, so the printout shows what the camera holds then. Exit code
 * 0 means success, 1 a failed camera call and 2 bad arguments.
 */
using System;
using System.Collections.Generic;
using Mars.Common;

namespace Mars.quariVia.Ps.Camera.Example
{
    // drives one camera model on the stand-in camera: sets the settings given, then prints what it reads back
    class Program
    {
        /// <summary>
        /// Each name must match both a "&lt;name&gt;List" and a "&lt;name&gt;_Camera" field of
        /// ParametersData, because the printout looks both up by reflection.
        /// </summary>
        private static readonly string[] settings = {
            "MeteringType", "Resolution", "ImageQuality", "WhiteBalance", "ISOSpeed", "FocusingZone",
            "FlashMode", "ExpComp", "FlashComp", "RedEyeCorr", "RedEyeLamp", "FlashPower" };

        static int Main(string[] args)
        {
            CameraInfo info = new CameraInfo(new CameraConnection());
            CamBase cam;

            // A missing or unknown model name ends in the usage text and exit code 2.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "SX400":
                    cam = new SX400(info, SX400.InitLocParams());
                    break;
                case "SX410":
                    cam = new SX410(info, SX410.InitLocParams());
                    break;
                case "SX420":
                    cam = new SX420(info, SX420.InitLocParams());
                    break;
                default:
                    return Usage();
            }

            ParametersData pd = cam.Parameters;
            List<ParametersData.ParametersId> ids = new List<ParametersData.ParametersId>();
            List<int> values = new List<int>();

            for (int i = 1; i < args.Length; ++i)
            {
                string[] pair = args[i].Split('=');
                ParametersData.ParametersId id;
                int value;

                // A setting name becomes an enum name by adding "_id", so "ISOSpeed=400" yields
                // ISOSpeed_id and 400. A value with a second "=" splits into three parts and is
                // refused.
                if (pair.Length != 2 || !Enum.TryParse(pair[0] + "_id", out id) || !int.TryParse(pair[1], out value))
                {
                    return Usage();
                }

                ids.Add(id);
                values.Add(value);
            }

            try
            {
                cam.loadParams();

                for (int i = 0; i < ids.Count; ++i)
                {
                    // the red-eye correction is set under the id RedEyeComp_id
                    string name = ids[i] == ParametersData.ParametersId.RedEyeComp_id
                        ? "RedEyeCorr" : ids[i].ToString().Replace("_id", "");
                    // setParam takes its value from the matching _Camera field, so that field has
                    // to be set first; for example, ISOSpeed_id becomes the field ISOSpeed_Camera.
                    typeof(ParametersData).GetField(name + "_Camera").SetValue(pd, values[i]);
                    cam.setParam(ids[i]);
                }

                cam.updateParams();
                cam.loadParams();
            }
            catch (CamException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            Console.WriteLine(args[0]);

            foreach (string setting in settings)
            {
                ParametersList list = (ParametersList)typeof(ParametersData).GetField(setting + "List").GetValue(pd);
                Console.WriteLine("{0}: {1}; camera: {2}", setting,
                    string.Join(", ", list.ConvertAll(p => p.Key + "=" + p.Value)),
                    typeof(ParametersData).GetField(setting + "_Camera").GetValue(pd));
            }

            Console.WriteLine("MaxZoom: {0}", pd.MaxZoom);
            Console.WriteLine("Zoom: {0}", pd.Zoom_Camera);
            Console.WriteLine("BatteryLevel: {0}", pd.BatteryLevel_Camera);
            Console.WriteLine("ShootingMode: {0}", pd.ShootingMode_Camera);
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- SX400|SX410|SX420 [SETTING=VALUE ...]");
            return 2;
        }
    }
}
