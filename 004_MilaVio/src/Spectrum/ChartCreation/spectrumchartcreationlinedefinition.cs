/*
 * Describes one marked wavelength line for spectrum charts: its wavelength, its legend text and a
 * colour chosen by name from the WPF Brushes palette. InitBrush builds a list of coloured labels,
 * one per Brushes property. That list serves both as the picker items and to resolve ColorName
 * into Color, Brush and SelectedLabel. InitBrush runs on construction and again whenever ReadXml
 * loads a colour. WriteXml and ReadXml store the wavelength, legend and colour name as attributes
 * of a LineDefinition node, and Copy and Duplicate carry these values between instances.
 */
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Reflection;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using OxyPlot.Wpf;
using OxyPlot;

namespace MilaVio.Spectrum.ChartCreation
{
    public class SpectrumChartCreationLineDefinition
    {
        public double Wavelength { get; set; }
        public string Legend { get; set; } = "";
        public Brush Brush { get; set; } = Brushes.BlueViolet;
        public OxyColor Color { get; set; } = OxyColors.BlueViolet;
        public string ColorName { get; set; } = "BlueViolet";

        public ItemCollection BrushCollection { get; set; } = null;
        public Label SelectedLabel { get; set; } = null;

        /// <summary>
        /// Reads every public static property of Brushes by reflection, so the list follows the
        /// framework's named colours in whatever order reflection returns them.
        /// </summary>
        public static List<Brush> GetBrushesList()
        {
            List<Brush> brush_list = new List<Brush>();

            foreach (PropertyInfo prop_info_loop in typeof(Brushes).GetProperties())
            {
                Brush brushLoop = prop_info_loop.GetValue(null, null) as Brush;
                brush_list.Add(brushLoop);
            }

            return brush_list;
        }

        public SpectrumChartCreationLineDefinition()
        {
            InitBrush();
        }

        private void InitBrush()
        {
            ListView listbox_brushes = new ListView();

            foreach (Brush brush in GetBrushesList())
            {
                OxyColor oxy_color = brush.ToOxyColor();

                Label brush_label = new Label()
                {
                    Content = oxy_color.GetColorName(),
                    Background = brush,
                    MinWidth = 125
                };
                listbox_brushes.Items.Add(brush_label);

                // The match compares the OxyColor's name with ColorName; if nothing matches,
                // Color, Brush and SelectedLabel keep their previous values.
                if (oxy_color.GetColorName() == ColorName)
                {
                    Color = oxy_color;
                    Brush = Color.ToBrush();
                    SelectedLabel = brush_label;
                }
            }

            BrushCollection = listbox_brushes.Items;
        }

        /// <summary>
        /// Copies the values and shares the source's SelectedLabel object. BrushCollection is not
        /// copied, so a duplicate keeps the list its own constructor built. A null argument leaves
        /// this instance unchanged.
        /// </summary>
        public void Copy(SpectrumChartCreationLineDefinition line_definition)
        {
            if (line_definition == null)
                return;

            Wavelength = line_definition.Wavelength;
            Legend = line_definition.Legend;
            SelectedLabel = line_definition.SelectedLabel;
            Brush = line_definition.Brush;
            Color = line_definition.Color;
            ColorName = line_definition.ColorName;
        }

        public SpectrumChartCreationLineDefinition Duplicate()
        {
            var new_line_definition = new SpectrumChartCreationLineDefinition();
            new_line_definition.Copy(this);
            return new_line_definition;
        }

        public bool WriteXml(XmlNode node)
        {
            try
            {
                // Writes a new LineDefinition child under node. The colour is stored by name, and
                // ReadXml turns that name back into a colour. Any exception is logged and reported
                // as false.
                XmlNode parent = RallazoXmlTools.AddNode(node, "LineDefinition"); if (parent == null)
                    return false;

                RallazoXmlTools.SetAttribute(parent, "Version", "1");
                RallazoXmlTools.SetAttribute(parent, "Wavelength", Wavelength);
                RallazoXmlTools.SetAttribute(parent, "Legend", Legend);
                RallazoXmlTools.SetAttribute(parent, "Color", ColorName);

                return true;
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError("ChartLineDefinition error: " + ex.Message);
                return false;
            }
        }

        public bool ReadXml(XmlNode node)
        {
            try
            {
                // Accepts either the LineDefinition node itself or a parent to search. Version is
                // read and ignored, and any missing attribute leaves the current value in place.
                XmlNode parent = node;
                if (node.Name != "LineDefinition")
                    parent = RallazoXmlTools.FindNode(node, "LineDefinition");
                if (parent == null)
                    return false;

                RallazoXmlTools.ReadAttribute(parent, "Version", out double _);
                if (RallazoXmlTools.ReadAttribute(parent, "Wavelength", out double wavelength))
                    Wavelength = wavelength;
                if (RallazoXmlTools.ReadAttribute(parent, "Legend", out string legend))
                    Legend = legend;
                if (RallazoXmlTools.ReadAttribute(parent, "Color", out string color))
                {
                    ColorName = color;
                    // Rebuilding the labels resolves the newly read name into Color, Brush and
                    // SelectedLabel.
                    InitBrush();
                }

                return true;
            }
            catch (System.Exception ex)
            {
                RallazoLogger.LogError("ChartLineDefinition error: " + ex.Message);
                return false;
            }
        }
    }
}
