namespace Thorlabs.MotionControl.Tools.Logging
{

    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// A class to hold settings relevant to the event log class.
    /// </summary>
    [Serializable]
    public class EventLogSettings
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="EventLogSettings"/> class.
        /// </summary>
        public EventLogSettings()
        {
            // These values are the in-code defaults. Properties marked XmlAttribute are persisted
            // by XmlSerializer, and a value equal to its DefaultValue is left out of the output.
            LogErrors = true;
            LogWarnings = true;
            LogInfo = true;
            // Copies the current value of LogInfo (true); the two are not linked afterwards.
            LogHeader = LogInfo;
            LogDiagnostics = false;
            LogTiming = false;

            // Buffer sizes used for scrolling and error retention; InitializeDefaultLogger
            // overrides both for the default logger.
            LogBufferLimit = 1000;
            ErrorBufferLimit = 100;
            LogDiagnosticsExt = false;

            ShowOutputWindow = true;
            KeepErrorsOnTop = true;
            OutputHeight = 150;

            // UpdateChoke and LogTiming are XmlIgnore, so they always come back at these
            // constructor values after deserialization.
            UpdateChoke = true;
            ClearOnDisplay = true;
            ClearOnStart = true;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether [clear on start].
        /// </summary>
        /// <value><c>true</c> if [clear on start]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool ClearOnStart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [clear on display].
        /// </summary>
        /// <value><c>true</c> if [clear on display]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool ClearOnDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [update choke].
        /// </summary>
        /// <value><c>true</c> if [update choke]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool UpdateChoke { get; set; }

        /// <summary>
        /// Gets or sets the log buffer limit, how big should the log buffer be before scrolling
        /// occurs, only works with feedback logging enabled.
        /// </summary>
        /// <value>The log buffer limit.</value>
        [DefaultValue(1000)]
        [XmlAttribute]
        public int LogBufferLimit { get; set; }

        /// <summary>
        /// Gets or sets the error buffer limit, how many errors.
        /// </summary>
        /// <value>The error buffer limit.</value>
        [DefaultValue(100)]
        [XmlAttribute]
        public int ErrorBufferLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log header]. Header messages are messages
        /// sent when a new device is connected or added.
        /// </summary>
        /// <value><c>true</c> if [log header]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool LogHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log info]. Information messages are messages
        /// that are just for information only. Most other messages are info messages.
        /// </summary>
        /// <value><c>true</c> if [log info]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool LogInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log diagnostics]. Diagnostic messages are 
        /// messages sent for more in-depth investigations.
        /// </summary>
        /// <value><c>true</c> if [log diagnostics]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogDiagnostics { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [log diagnostics ext]. These messages
        /// are diagnostic messages that are sent from a device where there is a need to
        /// export the diagnostics.
        /// </summary>
        /// <value><c>true</c> if [log diagnostics ext]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogDiagnosticsExt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log warnings]. Warning messages notify the user that an error is influencing the quality of the performance of the device.
        /// </summary>
        /// <value><c>true</c> if [log warnings]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool LogWarnings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log errors]. Error messages contain information on when an actual error has occured.
        /// </summary>
        /// <value><c>true</c> if [log errors]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool LogErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log timing].
        /// </summary>
        /// <value><c>true</c> if [log timing]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool LogTiming { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [keep errors on top].
        /// </summary>
        /// <value><c>true</c> if [keep errors on top]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool KeepErrorsOnTop { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show output window].
        /// </summary>
        /// <value><c>true</c> if [show output window]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool ShowOutputWindow { get; set; }

        /// <summary>
        /// Gets or sets the height of the output.
        /// </summary>
        /// <value>The height of the output.</value>
        [DefaultValue(150.0)]
        public double OutputHeight { get; set; }
        #endregion
    }


    /// <summary>
    /// A class to hold extended settings for event logging. This includes settings not generally used or not
    /// applicable for use with the event logger.
    /// </summary>
    [Serializable]
    public class ExtendedEventLogSettings : EventLogSettings
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedEventLogSettings"/> class.
        /// </summary>
        public ExtendedEventLogSettings()
        {
            // All communication categories start off; CommsLogging becomes true only when one of
            // the Rx/Tx flags is set, and LogComms alone does not count.
            LogComms = false;
            LogCommsRx = false;
            LogCommsTx = false;
            LogCommsStatusRx = false;
            LogCommsStatusTx = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [log comms]. Comms represents settings that are enabled to capture
        /// basic data communications between the PC and a device, these only apply to devices connected via the USB
        /// or Ethernet.
        /// </summary>
        /// <value><c>true</c> if [log comms]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogComms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log comms rx base].
        /// </summary>
        /// <value><c>true</c> if [log comms rx base]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogCommsRx { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log comms status rx] events.
        /// </summary>
        /// <value><c>true</c> if [log comms status rx]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogCommsStatusRx { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log comms tx] events.
        /// </summary>
        /// <value><c>true</c> if [log comms tx]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogCommsTx { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [log comms status tx] events.
        /// </summary>
        /// <value><c>true</c> if [log comms status tx]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool LogCommsStatusTx { get; set; }

        /// <summary>
        /// Determines whether [comms logging] is [enabled]; otherwise, <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if [is enabled]; otherwise, <c>false</c>.</value>
        public bool CommsLogging => LogCommsRx || LogCommsTx || LogCommsStatusRx || LogCommsStatusTx;
        #endregion
    }

}
