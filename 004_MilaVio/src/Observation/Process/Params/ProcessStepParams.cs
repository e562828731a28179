/*
 * Base class for the parameters of one process step, acting as a step with no settings. It always
 * reports Complete, matches anything through IsEqual, writes nothing and fails to read with a
 * logged error. Derived classes override CreateInstance, Duplicate, IsEqual and the Xml methods.
 */
using System;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Base class of process step parameters
    /// </summary>
    public class ProcessStepParams
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams()
        {
        }
        #endregion Constructor

        #region CreateInstance / Duplicate
        public virtual ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams();
        }

        public virtual ProcessStepParams Duplicate()
        {
            // Duplicate copies no data here and just returns a fresh instance from CreateInstance,
            // so the copy has the subclass type when CreateInstance is overridden.
            return CreateInstance();
        }
        #endregion CreateInstance / Duplicate

        #region GetStatus
        public virtual ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }
        #endregion GetStatus

        #region IsEqual
        public virtual bool IsEqual(object obj)
        {
            return true;
        }
        #endregion IsEqual

        #region GetHashCode / Equals
        public override int GetHashCode()
        {
            // The hash stays the object default, which matches the reference check in Equals.
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // base.Equals is object reference equality, so unless Equals is overridden, two
            // distinct instances never compare equal, even when IsEqual is true.
            if (base.Equals(obj) == false || IsEqual(obj) == false)
            {
                return false;
            }
            return true;
        }
        #endregion GetHashCode / Equals

        #region XmlWrite
        public virtual bool XmlWrite(XmlNode p_node)
        {
            // False tells the caller no XML was written.
            return false;
        }
        #endregion XmlWrite

        #region XmlRead
        public virtual bool XmlRead(XmlNode p_node)
        {
            RallazoLogger.LogError("Trying to read an empty process step param");
            return false;
        }
        #endregion XmlRead
    }
}
