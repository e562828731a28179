namespace Thorlabs.MotionControl.Tools.Logging
{
    #region

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Used to note the catagory of a single logged event
    /// 
    /// Final list of catagories and binary operators to use to mask off
    /// events for specific logging purposes.
    /// </summary>
    public enum EventCatagory
    {
        // Standard Events //
        /// <summary>Header messages are normally sent one time only when a device is connected</summary>
        [EventStringValue("Header")]
        Header = 1 << 0,
        /// <summary>
        ///  Things that raise errors of any sort
        /// </summary>
        [EventStringValue("Error")]
        Error = 1 << 1,
        /// <summary>
        /// Things like LCC not found, comms broke...
        /// </summary>
        [EventStringValue("Warning")]
        Warning = 1 << 2,
        /// <summary>
        /// Informational only ( mostly ALL other messages may be informational)
        /// </summary>
        [EventStringValue("Information")]
        Info = 1 << 3,
        /// <summary>Diagnostic messages are used during inhouse debugging and diagnostics</summary>
        [EventStringValue("Diagnostic")]
        Diagnostic = 1 << 4,

        /// <summary>Diagnostic messages are used during inhouse debugging and diagnostics</summary>
        [EventStringValue("Diagnostic Ext")]
        DiagnosticExt = 1 << 5,

        /// <summary>Errors the program cannot carry on from</summary>
        [EventStringValue("Fatal")]
        Fatal = 1 << 6,
       
        /// <summary>
        /// Timing Infomation
        /// </summary>
        [EventStringValue("Timing")]
        Timing = 1 << 7,
    }

    /// <summary>
    /// enumerator values for extended logging. These settings apply only when there is a desire to log
    /// advanced data logging, such as low level communication's messages.
    /// </summary>
    public enum ExtendedLoggingCatagory
    {

        /// <summary>
        /// Broad setting of options that represent PC &lt;-&gt; Device communications, not applicable for .Net devices and Open source devices
        /// </summary>
        [EventStringValue("Comms")]
        Comms = 1 << 8,


        /// <summary>
        /// RX Base comms string events.
        /// </summary>
        [EventStringValue("Comms Rx")]
        CommsRx1 = 1 << 12,


        /// <summary>
        /// RX Status string  events.
        /// </summary>
        [EventStringValue("Comms Rx Status")]
        CommsRx2 = 1 << 13,


        /// <summary>
        /// TX Base comms string events.
        /// </summary>
        [EventStringValue("Comms Tx")]
        CommsTx1 = 1 << 14,


        /// <summary>
        /// TX Status string  events.
        /// </summary>
        [EventStringValue("Comms Tx Status")]
        CommsTx2 = 1 << 15,
    }

    /// <summary>
    /// Interface for classes that support an event log
    /// </summary>
    public interface IEventLoggerDisplay
    {
        #region Methods

        /// <summary>
        /// Displays the event log.
        /// </summary>
        /// <param name="title">The title.</param>
        void DisplayEventLog(string title);

        /// <summary>
        /// Displays the event log.
        /// </summary>
        void DisplayEventLog();

        /// <summary>
        /// Displays a message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="includeErrors">if set to <c>true</c> [include errors].</param>
        /// <param name="flagErrors">if set to <c>true</c> [flag errors].</param>
        void DisplayMessage(string title, string detail = null, bool includeErrors = true, bool flagErrors = true);

        /// <summary>Displays an error message.</summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="pars">The pars.</param>
        /// <param name="details">The details.</param>
        void DisplayError(string functionName, Exception ex, Dictionary<string, object> pars = null, string details = null);

        /// <summary>Displays an established error message.</summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="error">The error.</param>
        /// <param name="pars">The pars.</param>
        /// <param name="details">The details.</param>
        void DisplayError(string functionName, string error = null, Dictionary<string, object> pars = null, string details = null);
        #endregion
    }
}
