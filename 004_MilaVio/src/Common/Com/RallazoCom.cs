using System.IO;
using System.Xml;

namespace MilaVio.Common.Com
{
    #region Com
    /// <summary>
    /// Connexion type 
    /// </summary>
    public enum ConnexionType
    {
        /// <summary>
        /// The members have implicit values 0 to 3, so reordering them changes any stored numeric
        /// values. The order differs from EDeviceConnexionType.
        /// </summary>
        IP,
        Serial,
        NumericId,
        TextId,
    }


    /// <summary>
    /// Parameters of connexions
    /// </summary>
    public interface IConnexionParameters
    {
        ConnexionType CONNEXION_TYPE { get; }

        /// <summary>
        /// Supplies the connection object that matches CONNEXION_TYPE.
        /// </summary>
        IDeviceConnexion GetConnexionManager();

        /// <summary>
        /// Both XML methods return a bool success flag instead of throwing.
        /// </summary>
        bool ReadXml(XmlNode node);

        bool WriteXml(XmlNode node);
    }

    /// <summary>
    /// I device connexion.
    /// </summary>
    public interface IDeviceConnexion
    {
        /// <summary>
        /// Returns whether a stream was obtained; the stream is delivered through the out
        /// parameter.
        /// </summary>
        bool GetStream(out Stream stream);

        void CloseStream();
    }

    /// <summary>
    /// Interface for communication frame parsing algorithms
    /// </summary>
    public interface IComFrame
    {
        // returns the full frame read (if any) and the length of the full frame read (or 0 if void read)
        bool Read(byte[] buffer, int buffer_len, out int frame_len);
    }
    #endregion // Com
}
