/*
 * Finds the cameras the SBig driver can see and describes each one as a detected device item for
 * SBigCamera to connect to. DetectDevice first calls CheckDriverAvailability, which needs a
 * registry value to exist and the driver to report a version of at least 4.117; only then does it
 * open the driver, query the USB slots and close the driver again. Each slot that reports a camera
 * becomes an item whose numeric identifier is the driver device type for that slot, which
 * SBigCamera.ConnectToDevice later passes back to the driver. GetImageName maps a camera
 * description to a logo file name and is also used by SBigCamera after it connects.
 */
using System;
using System.Collections.Generic;
using MilaVio.Common.Log;
using MilaVio.Device.Camera.SBig.Base;

using MilaVio.Resources.Localization;
using MilaVio.Common.Com;
using System.Windows;
using MilaVio.Device;
using System.Collections.Concurrent;

namespace MilaVio.Device.Camera.SBig
{
    /// <summary>
    /// SBig camera enumeration.
    /// </summary>
    public class SBigEnum
    {
        /// <summary>
        /// Holds the result of the driver check; it becomes true only after a successful version
        /// comparison and is set to false when any step of the check throws.
        /// </summary>
        private static bool IsAvailable = false;
        private static bool IsAvailableChecked = false;

        /// <summary>
        /// Check if the driver is installed in the right version.
        /// </summary>
        /// <returns></returns>
        private static bool CheckDriverAvailability()
        {
            if (!IsAvailableChecked)
            {
                try
                {
                    // First : Check if the driver is installed
                    object oDriverNameOfficial = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\SBIG\\SBIGUDRV\\DriverChecker64", "STModel", null);
                    // A missing registry value makes Registry.GetValue return null, which skips
                    // driver probing and leaves IsAvailable as it was.
                    if (oDriverNameOfficial != null)
                    {
                        // A separate wrapper is used only for the version probe, and the driver it
                        // opened is closed again once the version query is done.
                        CSBigCam camTest = new CSBigCam();

                        // Second : Detect the driver version
                        if (camTest.OpenDriver() == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                        {
                            SBigDrv.GetDriverInfoResults0 res;
                            if (camTest.GetDriverInfo(SBigDrv.DRIVER_REQUEST.DRIVER_STD, out res) == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                            {
                                // The version word holds the major number in its high byte and the
                                // minor in its low byte, so 0x0475 gives 4.117, the lowest version
                                // accepted.
                                byte major = (byte)((res.version & 0xFF00) >> 8);
                                byte minor = (byte)(res.version & 0x00FF);
                                Version vDriverVersion = new Version(major, minor);
                                // Version compares the major number first and the minor second, so
                                // 5.0 passes while 4.116 fails.
                                Version vMinimalVersion = new Version(4, 117);

                                // Log the driver version
                                RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_IsAvailable_detectedVersion, SBigCamera.BrandName, vDriverVersion.ToString()), LogLevel.Basic);
                                
                                // Check if the version is compatible
                                if (vDriverVersion >= vMinimalVersion)
                                {
                                    IsAvailable = true;
                                }
                                else
                                {
                                    RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_IsAvailable_notSupported, SBigCamera.BrandName, vDriverVersion, vMinimalVersion), LogLevel.Basic);
                                }
                            }
                            camTest.CloseDriver();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one from reading the registry, marks the driver
                    // unavailable instead of reaching the caller.
                    IsAvailable = false;
                }
            }
            // The returned value is the stored field, so it can reflect the result of an earlier
            // call.
            return IsAvailable;
        }

        /// <summary>
        /// Detection of SBig device on the current PC.
        /// </summary>
        /// <returns>List of sbig device usable</returns>
        public static List<DetectedDeviceItem> DetectDevice()
        {
            RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_DetectDevice, SBigCamera.BrandName), LogLevel.Expert);

            // The list stays empty when the driver is unavailable, when it cannot be opened or
            // when the USB query fails.
            List<DetectedDeviceItem> outList = new List<DetectedDeviceItem>();
            SBigEnum enumerator = new SBigEnum();

            // First check Driver availability
            if (CheckDriverAvailability())
            {
                CSBigCam sbig = new CSBigCam();

                RallazoLogger.LogInfo("Trying to find SBig device...", LogLevel.Expert);

                // Open the driver
                SBigDrv.PAR_ERROR errOpenDriver = sbig.OpenDriver();
                if (errOpenDriver == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                {
                    // Then ... detect the device usable

                    // USB device

                    // Query the USB
                    SBigDrv.QueryUSBResults queryUsb;
                    // On a failed query the driver is closed before the early return, so no open
                    // driver is left behind.
                    SBigDrv.PAR_ERROR errQuerryUSB = sbig.QueryUsb(out queryUsb);
                    if (errQuerryUSB != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                    {
                        RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_DetectDevice_error, errQuerryUSB, SBigCamera.BrandName), LogLevel.Basic);
                        sbig.CloseDriver();
                        return outList;
                    }

                    // List all connected cameras.
                    for (int i = 0; i < queryUsb.usbInfo.Length; i++)
                    {
                        // Slots without a camera are skipped but still use up an index, so the
                        // identifier built below is DEV_USB1 plus the slot position, not plus the
                        // number of cameras found; a camera in slot 2 gets DEV_USB1 + 2.
                        if (queryUsb.usbInfo[i].cameraFound != 0)
                        {
                            // The name.
                            string strName = new string(queryUsb.usbInfo[i].name);
                            // The name is cut at the first NUL character of the fixed-size char
                            // array.
                            strName = strName.Substring(0, strName.IndexOf('\0'));

                            // The serial number
                            string strSN = new string(queryUsb.usbInfo[i].serialNumber);
                            // The serial number drops its first character as well as everything
                            // from the first NUL, so a buffer holding one leading character, then
                            // 123, then NUL padding yields 123.
                            strSN = strSN.Substring(1, strSN.IndexOf('\0') - 1);

                            // Prepare the connexion
                            ConnexionParameters_NumericIdentifier connectId = new ConnexionParameters_NumericIdentifier((ushort)((int)SBigDrv.SBIG_DEVICE_TYPE.DEV_USB1 + i));

                            // Create RALLAZO Object
                            DetectedDeviceItem item = new DetectedDeviceItem()
                            {
                                DeviceType = ERallazoDeviceType.Camera,
                                Name = strName,
                                SerialNumber = strSN,
                                ConnexionParameters = connectId,
                                Class = typeof(SBigCamera),
                                ImageName = GetImageName(strName)
                            };
                            // Class names SBigCamera as the type to create for this item, and
                            // ImageName is chosen from the USB name with the same rules used after
                            // connecting.
                            outList.Add(item);
                        }
                    }

                    // Close driver
                    sbig.CloseDriver();
                }
                else
                {
                    RallazoLogger.LogError("Error while trying to find SBig device: " + errOpenDriver.ToString(), LogLevel.Expert);
                }
            }

            return outList;
        }

        /// <summary>
        /// Return the real name of the device.
        /// </summary>
        /// <param name="p_inDescription">String used as source to determine the image used for the camera's logo.</param>
        /// <returns>The file name of the image to display for the given camera's description.</returns>
        public static string GetImageName(string p_inDescription)
        {
            string strImageName;
            // Patterns are tested in order and the first Contains match wins, so patterns that
            // share a prefix come longest first: ST-i before ST-, STXL before STX. Contains is
            // case-sensitive here, and a null description throws.
            if (p_inDescription.Contains("ST-i"))
                strImageName = "SBig_STi.jpg";
            else if (p_inDescription.Contains("ST-"))
                strImageName = "SBig_ST.jpg";
            else if (p_inDescription.Contains("STF-8300"))
                strImageName = "SBig_STF8300.jpg";
            else if (p_inDescription.Contains("STF-8050"))
                strImageName = "SBig_STF8050.jpg";
            else if (p_inDescription.Contains("STT"))
                strImageName = "SBig_STT.jpg";
            else if (p_inDescription.Contains("STXL"))
                strImageName = "SBig_STXL.jpg";
            else if (p_inDescription.Contains("STX"))
                strImageName = "SBig_STX.jpg";
            else if (p_inDescription.Contains("SG"))
                strImageName = "SBig_SG4.jpg";
            else if (p_inDescription.Contains("All"))
                strImageName = "SBig_AllSky.jpg";
            else
                strImageName = "sbig_logo25x100.jpg";
            // A description matching no pattern gets the generic logo file.
            return strImageName;
        }
    }
}
