// Stand-in for the file export helper of OxyPlot.WindowsForms (not served): writes any OxyPlot
// exporter's output to a file.
using System.IO;

namespace OxyPlot.WindowsForms
{
    public static class ExporterExtensions
    {
        public static void ExportToFile(this IExporter exporter, IPlotModel model, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                exporter.Export(model, stream);
            }
        }
    }
}
