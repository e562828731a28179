/*
 * QHY camera class whose constructor only calls StartServer on its pipe manager with the name
 * QhyCameraMgr.
 */
using MilaVio.Device;
using MilaVio.Device.Camera.Qhy.Base;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Device.Camera.Qhy
{
    public class QHYCamera : RallazoDevice_Camera
    {
        RallazoAnonymousPipeMgr m_pipe = new RallazoAnonymousPipeMgr();
        public QHYCamera()
        {
            m_pipe.StartServer("QhyCameraMgr");
        }
    }
}
