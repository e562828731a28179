using FITS;
using MilaVio.Acquisition.Customer;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device;
using MilaVio.Img;
using MilaVio.Sequence;
using MilaVio.Sequence.Observation;
using System;
using System.Collections.Generic;

namespace MilaVio.Acquisition
{
    #region Enum
    /// <summary>
    /// Describe the status of the acquisition system
    /// </summary>
    public enum AcquisitionStatus
    {
        /// <summary>
        /// The acquisition system is ready to start.
        /// </summary>
        Available,
        /// <summary>
        /// The acquisition system is busy.
        /// </summary>
        Busy,
    }

    /// <summary>
    /// Describe the kind of sequence used as acquisition source
    /// </summary>
    public enum EnumAcqSourceSeqType
    {
        /// <summary>
        /// The sequence item
        /// </summary>
        SequenceItem,
        /// <summary>
        /// The sequence
        /// </summary>
        Sequence,
    }    
    #endregion // Enum


    #region IAcqSource
    /// <summary>
    /// Interface providing standard acquisition source methods
    /// </summary>
    public interface IAcqSource
    {
        #region Public properties
        /// <summary>
        /// Source of the acquisition
        /// </summary>
        AcqSourceId SOURCE_ID { get; }

        /// <summary>
        /// Device that can be proposed for selection to the user
        /// </summary>
        /// <returns></returns>
        List<DeviceIdentifier> GetDeviceServiceList();

        /// <summary>
        /// False if the user should not be able to change the devices selection
        /// </summary>
        bool CanSelectDevice { get; }

        /// <summary>
        /// Get the type of the source's user control
        /// </summary>
        Type GetUserControlType();

        /// <summary>
        /// The current mode : preview or not
        /// </summary>
        PreviewMode PREVIEW_MODE { get; set; }
        #endregion // Public properties

        #region Methods
        /// <summary>
        /// Get estimation of the duration of the sequence
        /// </summary>
        /// <returns></returns>
        TimeSpan GetDurationEstimation(bool previewMode);

        /// <summary>
        /// Number of images expected to be taken
        /// </summary>
        /// <returns></returns>
        int GetImageCount();

        /// <summary>
        /// Get the runner for this source
        /// </summary>
        /// <returns>The specific runner for this source</returns>
        IAcqSource_Runner GetRunner();

        /// <summary>
        /// Can the source run ?
        /// </summary>
        bool CanRun();

        /// <summary>
        /// Save the seq source : notification from external actor
        /// </summary>
        void Save();
        #endregion // Methods
    }
    #endregion // IAcqSource

    #region IAcqSource_UserControl
    /// <summary>
    /// Interface providing get and set access for the selection of acq source
    /// </summary>
    public interface IAcqSource_UserControl
    {
        /// <summary>
        /// Event fired when the interface is modified
        /// </summary>
        event EventHandler OnSourceModified;

        /// <summary>
        /// These members match the names and types of the WPF control properties. A UserControl
        /// implementing this interface therefore gets DataContext and IsEnabled from its base
        /// class. SelectedItem and OnSourceModified must be supplied by the implementing control,
        /// and the acquisition panel uses them to read and react to the chosen sequence item.
        /// </summary>
        object DataContext { get; set; }
        bool IsEnabled { get; set; }
        SequenceItem SelectedItem { get; set; }
    }
    #endregion // IAcqSource_UserControl

    #region IAcqSourceRunner
    /// <summary>
    /// Info from the acquisition interface
    /// </summary>
    public interface IAcqSource_Runner
    {
        #region Public properties
        /// <summary>
        /// The source of the acquisition runner
        /// </summary>
        IAcqSource SOURCE { get; set; }

        /// <summary>
        /// The last computed progress status
        /// </summary>
        AcqProgressStatus PROGRESS_STATUS { get; set; }

        /// <summary>
        /// Run stop requested ? 
        /// </summary>
        bool STOP_Requested { get; set; }
        #endregion // Public properties

        #region Events
        /// <summary>
        /// Run finished event
        /// </summary>
        event AcqResultEventHandler OnRunFinished;

        /// <summary>
        /// Running progress event
        /// </summary>
        event AcqProgressStatusEventHandler OnRunProgress;
        #endregion // Event

        #region Methods
        /// <summary>
        /// Start the run asynchronously
        /// </summary>
        void Run_Async();

        /// <summary>
        /// Start the run
        /// </summary>
        void Run();

        /// <summary>
        /// Is called when a stop is requested
        /// </summary>
        void RequestStop(bool immediate);

        /// <summary>
        /// Get the duration estimation of this sequence including overheads
        /// </summary>
        /// <returns></returns>
        TimeSpan GetDurationEstimation();
        #endregion // Methods
    }
    #endregion // IAcqSource_Runner

}
