// Stand-in for OxyPlot.Wpf's PngExporter (not served here): the PNG is drawn by the served
// OxyPlot.SkiaSharp exporter; ExportToBitmap decodes that PNG into a WPF bitmap.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter : IExporter
    {
        public int Width { get; set; } = 700;
        public int Height { get; set; } = 400;
        public OxyColor Background { get; set; } = OxyColors.White;

        public void Export(IPlotModel model, Stream stream)
        {
            // OxyPlot.SkiaSharp paints the model's own background: lend it the exporter's for the export.
            PlotModel plotModel = model as PlotModel;
            OxyColor modelBackground = plotModel != null ? plotModel.Background : OxyColors.Undefined;
            if (plotModel != null)
                plotModel.Background = Background;
            try
            {
                new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height }.Export(model, stream);
            }
            finally
            {
                if (plotModel != null)
                    plotModel.Background = modelBackground;
            }
        }

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Export(model, stream);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
