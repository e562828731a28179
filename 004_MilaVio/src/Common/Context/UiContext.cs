/*
 * Keeps one UI context object per observation name and tracks which name is active. The indexer
 * returns null for an unknown name and adds or replaces on set. Setting ActiveObservation records
 * the observation's name, or an empty string for null, and creates a context for that name if none
 * exists. It then stores the observation in that context, so ActiveObservationContext and
 * ActiveObservation read it back through the same name.
 */
using System.Collections.Generic;

namespace MilaVio.Common.Context
{
    public class UiContext
    {
        private Dictionary<string, Observation.Common.UiContext_Observation> m_dicUiContext = new Dictionary<string, Observation.Common.UiContext_Observation>();
        private string m_nameActiveObservation = "";

        public Observation.Common.UiContext_Observation this[string observation]
        {
            get
            {
                if (!m_dicUiContext.ContainsKey(observation))
                {
                    return null;
                }
                return m_dicUiContext[observation];
            }
             
            set
            {
                if(!m_dicUiContext.ContainsKey(observation))
                {
                    m_dicUiContext.Add(observation, value);
                    return;
                }
                m_dicUiContext[observation] = value;
            }
        }

        public Observation.Common.UiContext_Observation ActiveObservationContext
        {
            get
            {
                // Gives null until an active observation has been set; after that the entry always
                // exists.
                return this[m_nameActiveObservation];
            }
        }

        public Observation.RallazoObservation ActiveObservation
        {
            get
            {
                if (ActiveObservationContext != null)
                    return ActiveObservationContext.Observation;
                return null;
            }
            set
            {
                // Null still gets a context entry, stored under the empty-string key and holding a
                // null observation.
                if (value == null)
                    m_nameActiveObservation = "";
                else
                    m_nameActiveObservation = value.Name;

                if (!m_dicUiContext.ContainsKey(m_nameActiveObservation))
                {
                    this[m_nameActiveObservation] = new Observation.Common.UiContext_Observation();
                }
                m_dicUiContext[m_nameActiveObservation].Observation = value;
            }
        }
    }
}
