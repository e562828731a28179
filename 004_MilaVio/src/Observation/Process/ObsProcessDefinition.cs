/*
 * Holds one observation process definition (name, subtype label, description, a type and subtype
 * ID, default step parameters per order, and a list of basket headers) and moves it to and from an
 * XML node. ReadXml accepts older layouts: the older root name, flat step lists before version
 * 4.0, and a "Sockets" basket node. It then tops up entry -1 with default steps. WriteXml always
 * stamps version 5.0 and writes the per-order layout, so a node it writes reads back through the
 * 4.0-and-above branch. CopyFrom and Duplicate copy each member through that member's own
 * Duplicate method.
 */
using MilaVio.Observation.Basket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process
{
	public class ObsProcessDefinition
	{
		static public readonly string XmlNodeName_old = "ProcessBaskets";
		static public readonly string XmlNodeName = "ProcessDefinition";

		/// <summary>
		/// Accepts both the current root name and the older one, so ReadXml and WriteXml can work
		/// directly on a node under either name.
		/// </summary>
		static public bool IsNodeName( string text )
		{
			return text == XmlNodeName || text == XmlNodeName_old;
		}

		// Process description

		public string Name { get; set; }
		public string SubtypeName { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// Holds type and subtype together. Equals compares it with IsEqual, and ReadXml uses its
		/// Type to decide which extra default steps to add.
		/// </summary>
		public RallazoProcessId ID { get; set; }
		public List<BasketHeader> BasketHeader_LIST { get; set; }
        /// <summary>
        /// Keyed by order index, and each value maps a step to its parameters. Key -1 is the entry
        /// that pre-4.0 files fill and that ReadXml tops up with default steps.
        /// </summary>
        public ProcessStepParamsOrderDictionary ProcessStepDefaultParams { get; set; }

		/// <summary>
		/// Gives type Unknown, subtype 0 and empty strings.
		/// </summary>
		public ObsProcessDefinition() : this( ERallazoProcessType.Unknown, 0, "", "", "" ) { }
		public ObsProcessDefinition( ERallazoProcessType process_type, int process_subtype, string name, string subtype_name, string description )
		{
			Name = name;
			SubtypeName = subtype_name;
			Description = description;
			ID = new RallazoProcessId( process_type, process_subtype );
            ProcessStepDefaultParams = new ProcessStepParamsOrderDictionary();
            // Seeds the -1 entry, so a new definition has it before any ReadXml.
            ProcessStepDefaultParams.Add( -1, new ProcessStepParamsDictionary() );
			BasketHeader_LIST = new List<BasketHeader>();
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Equality rests only on Name and ID. Subtype label, description, step parameters and
		/// baskets are not compared, so two definitions that differ only there count as equal.
		/// </summary>
		public override bool Equals( object obj )
		{
			var other = obj as ObsProcessDefinition;
			if (other == null)
				return false;

			if (Name != other.Name || !ID.IsEqual( other.ID ))
				return false;

			return true;
		}

		/// <summary>
		/// Copies the name, labels and a duplicate of the ID. It replaces the step parameters with
		/// duplicates of the source entries and appends a duplicate of each source basket header to
		/// this list.
		/// </summary>
		public void CopyFrom( ObsProcessDefinition process )
		{
			Name = process.Name;
			SubtypeName = process.SubtypeName;
			Description = process.Description;
			ID = process.ID.Duplicate();

            // Clearing also drops the seeded -1 entry; it comes back only if the source has key
            // -1.
            ProcessStepDefaultParams.Clear();
            foreach (int key in process.ProcessStepDefaultParams.Keys)
            {
                ProcessStepDefaultParams.Add(key, process.ProcessStepDefaultParams[key].Duplicate());
            }
			foreach (var b in process.BasketHeader_LIST)
			{
				BasketHeader_LIST.Add( b.Duplicate() );
			}
		}

		/// <summary>
		/// Starts from a fresh instance, so the basket list that CopyFrom appends to is empty and
		/// the copy ends with exactly the source's headers.
		/// </summary>
		public ObsProcessDefinition Duplicate()
		{
			ObsProcessDefinition ret = new ObsProcessDefinition();
			ret.CopyFrom( this );
			return ret;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Contains uses the header type's equality, so adding an equal header twice keeps one
		/// entry.
		/// </summary>
		public void Add( BasketHeader p_inImageBasket )
		{
			if (!BasketHeader_LIST.Contains( p_inImageBasket ))
			{
				BasketHeader_LIST.Add( p_inImageBasket );
			}
		}

		/// <summary>
		/// Returns false on a null node, when the ID fails to write, or when a step's parameters
		/// fail to write. In the last case, whatever was already written stays in the node.
		/// </summary>
		public bool WriteXml(XmlNode p_inXmlNode, bool writeParams)
		{
			if (p_inXmlNode == null)
			{
				return false;
			}

			XmlNode root = p_inXmlNode;
			// When given a parent node, finds or creates (the true argument) its
			// "ProcessDefinition" child and writes there.
			if(!IsNodeName(root.Name))
			{
				root = root.FindNode(XmlNodeName, true);
			}

			// Always 5.0, so ReadXml takes the per-order branch for anything written here.
			root.SetAttribute("Version", 5.0, true);

			root.SetAttribute("Name", Name, true);
			root.SetAttribute("SubtypeName", SubtypeName, true);
			root.SetAttribute("Description", Description, true);
			if (!ID.WriteXml( root ))
			{
				return false;
			}

            if (ProcessStepDefaultParams.Count > 0)
            {
                if (writeParams)
                {
                    XmlNode stepSection = root.FindNode("ProcessStepParams", true);
                    foreach (int index in ProcessStepDefaultParams.Keys)
                    {
                        // Writes one child per order index, named by OrderIdentifier.Generate;
                        // ReadXml turns the name back into the key with OrderIdentifier.GetIndex.
                        XmlNode stepNode = stepSection.FindNode(MilaVio.Observation.Process.Common.OrderIdentifier.Generate(index), true);

                        foreach (ProcessStepParams stepParams in ProcessStepDefaultParams[index].Values)
                        {
                            if (!stepParams.XmlWrite(stepNode))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Baskets, like step parameters, are written only when writeParams is true; with
            // false, only the attributes and the ID are stored.
            if (writeParams)
            {
                XmlNode socketsXmlNode = root.FindNode("Baskets", true);
                foreach (BasketHeader output_imageBasketDef in BasketHeader_LIST)
                {
                    output_imageBasketDef.WriteXml(socketsXmlNode);
                }
            }
			return true;
		}

		/// <summary>
		/// Fills this instance from the node or one of its children. Returns false when no root is
		/// found, when the ID or a step node fails to read, or when no basket node is found. A
		/// basket that fails to load makes the result false but does not stop the others from
		/// loading.
		/// </summary>
		public bool ReadXml( XmlNode p_inNode, bool readParams )
		{
			bool ret = true;

			XmlNode root = p_inNode;
			// Tries the current child name first, then the older one.
			if(!IsNodeName(root.Name ))
			{
				root = p_inNode.FindNode(XmlNodeName, false);
				if (root == null)
				{
					root = p_inNode.FindNode(XmlNodeName_old, false);
					if (root == null)
						return false;
				}
			}

            // Selects the parameter layout read below: none at 1.0 or below, a flat list below
            // 4.0, one node per order from 4.0.
            double version;
			root.ReadAttribute("Version", out version);

			string value;
			if (root.ReadAttribute("Name", out value))
			{
				Name = value;
			}
			if (root.ReadAttribute("SubtypeName", out value))
			{
				SubtypeName = value;
			}
			if (root.ReadAttribute("Description", out value))
			{
				Description = value;
			}
			if (!ID.ReadXml( root ))
			{
				return false;
			}

            // The seeded -1 entry is emptied away here. With readParams false the method returns
            // at once, leaving the dictionary empty and the baskets untouched.
            ProcessStepDefaultParams.Clear();
            if (!readParams)
            {
                return ret;
            }

            // When the version is 1.0 or below, the -1 entry is added empty before the defaults
            // are filled in further down.
            if (version > 1.0)
            {
                // Tries the newer section name first, then the older "ProcessStepDefaultParams".
                XmlNode rootParams = root.FindNode("ProcessStepParams", false);
                if (rootParams == null)
                {
                    rootParams = root.FindNode("ProcessStepDefaultParams", false);
                }

                if (rootParams != null)
                {
                    // Pre-4.0 files list step nodes directly, and all of them go into entry -1.
                    // For example, a 3.0 file with hotPixel and Crop nodes gives a single entry -1
                    // holding both.
                    if (version < 4.0)
                    {
                        ProcessStepParamsDictionary stepParams = new ProcessStepParamsDictionary();
                        ProcessStepDefaultParams.Add( -1, stepParams);

                        foreach (XmlNode node in rootParams.ChildNodes)
                        {
                            MilaVio.Observation.Process.Common.ERallazoProcessStep stepId;
                            ProcessStepParams stepParameters;
                            if (!ProcessStepParamsLoader.ReadXml(node, out stepId, out stepParameters))
                            {
                                return false;
                            }
                            stepParams.Add(stepId, stepParameters);
                        }

                    }
                    if (version >= 4.0)
                    {
                        // From 4.0, each child is an order node whose name GetIndex maps to a key,
                        // and its own children are the steps for that order. For example, two
                        // order nodes give two keys.
                        foreach (XmlNode xmlChannelParams in rootParams.ChildNodes)
                        {
                            ProcessStepParamsDictionary stepParams = new ProcessStepParamsDictionary();
                            ProcessStepDefaultParams.Add(MilaVio.Observation.Process.Common.OrderIdentifier.GetIndex(xmlChannelParams.Name), stepParams);

                            foreach (XmlNode node in xmlChannelParams.ChildNodes)
                            {
                                MilaVio.Observation.Process.Common.ERallazoProcessStep stepId;
                                ProcessStepParams stepParameters;
                                if (!ProcessStepParamsLoader.ReadXml(node, out stepId, out stepParameters))
                                {
                                    return false;
                                }
                                stepParams.Add(stepId, stepParameters);
                            }

                        }
                    }
                }
                else
                {
                    // Covers a version above 1.0 with no parameter section: an empty -1 entry
                    // gives the defaults below a place to go.
                    ProcessStepDefaultParams.Add(-1, new ProcessStepParamsDictionary());
                }
            }

            // Covers files at 1.0 or below, and 4.0-and-above files that have no order node
            // mapping to -1.
            if (!ProcessStepDefaultParams.ContainsKey(-1))
            {
                ProcessStepDefaultParams.Add(-1, new ProcessStepParamsDictionary());
            }

            // Steps already read keep their loaded values, and only missing ones get defaults.
            // hotPixel is added for every process type, the other three steps only for Alpy600.
            if (!ProcessStepDefaultParams[-1].ContainsKey(MilaVio.Observation.Process.Common.ERallazoProcessStep.hotPixel))
            {
                ProcessStepDefaultParams[-1].Add(MilaVio.Observation.Process.Common.ERallazoProcessStep.hotPixel, ProcessStepParams_HotPixels.Default());
            }
            if (ID.Type == ERallazoProcessType.Alpy600)
            {
                if (!ProcessStepDefaultParams[-1].ContainsKey(MilaVio.Observation.Process.Common.ERallazoProcessStep.Crop))
                {
                    ProcessStepDefaultParams[-1].Add(MilaVio.Observation.Process.Common.ERallazoProcessStep.Crop, ProcessStepParams_Crop.Default());
                }
                if (!ProcessStepDefaultParams[-1].ContainsKey(MilaVio.Observation.Process.Common.ERallazoProcessStep.calibX))
                {
                    ProcessStepDefaultParams[-1].Add(MilaVio.Observation.Process.Common.ERallazoProcessStep.calibX, ProcessStepParams_CalibrationX_SingleOrder.Default());
                }
                if (!ProcessStepDefaultParams[-1].ContainsKey(MilaVio.Observation.Process.Common.ERallazoProcessStep.Scale))
                {
                    ProcessStepDefaultParams[-1].Add(MilaVio.Observation.Process.Common.ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());
                }
            }

            // The node is looked up without creating it, so the legacy "Sockets" fallback is
            // reached when it is missing.
            var imageBaskets = root.FindNode("Baskets", false);
			if(imageBaskets == null)
			{
				// Here FindNode is called with true, as WriteXml does when a node must exist.
				// False is returned only if no node comes back.
				imageBaskets = root.FindNode("Sockets", true);
				if (imageBaskets== null)
				{
					return false;
				}
			}

			// The list is replaced, not merged, by what this node holds.
			BasketHeader_LIST.Clear();
			foreach (XmlNode node in imageBaskets.ChildNodes)
			{
				BasketHeader basket;
				// A header that fails to load is skipped and the overall result set to false, so
				// the remaining headers still load.
				if (!BasketHeader.CreateFromXml( node, out basket ))
				{
					ret = false;
				}
				else
				{
					BasketHeader_LIST.Add( basket );
				}
			}

			return ret;
		}

		/// <summary>
		/// Creates one basket per header, in list order, and keys each in the array by its own
		/// header Id.
		/// </summary>
		public RallazoBasketArray CreateImageBasket()
		{
			RallazoBasketArray ret = new RallazoBasketArray();
			foreach (BasketHeader headerDefinition in BasketHeader_LIST)
			{
				var curBasket = headerDefinition.CreateBasket();
				ret.Add( curBasket.Header.Id, curBasket );
			}
			return ret;
		}
	}
}
