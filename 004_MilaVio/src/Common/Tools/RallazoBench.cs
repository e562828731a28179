/*
 * Times the stages of an image-processing run with a set of stopwatches and reports them as
 * milliseconds and as percentages. A caller brackets the run with Start and Stop, and brackets
 * each conversion and FIT load or save with the matching Start/Stop pair. While a FIT load or save
 * is open, the IsIO flag sends conversion timings to the "_io" stopwatches instead of the plain
 * ones. While the public SW_ProcessWithoutMaster stopwatch is running, each conversion is also
 * timed on a "PostMaster" stopwatch. ComputeStats turns all the counters into one snapshot, and
 * the three Report methods format it.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using System.Diagnostics;

namespace MilaVio.Common.Tools
{
    public class RallazoBench
    {
        /// <summary>
        /// Instance and Instance2 are two independent benches; the private constructor means no
        /// other instance can be made outside this class, and the two share no stopwatches.
        /// </summary>
        public static RallazoBench Instance = new RallazoBench();
        public static RallazoBench Instance2 = new RallazoBench();

        /// <summary>
        /// True only between FitIoLoadStart/FitIoLoadStop or FitIoSaveStart/FitIoSaveStop, and read
        /// by the conversion methods to choose which stopwatch to run.
        /// </summary>
        public bool IsIO = false;

        private Stopwatch SW_CreateIsisImage = new Stopwatch();
        private Stopwatch SW_FillFromIsisImage = new Stopwatch();

        private Stopwatch SW_CreateIsisImage_io = new Stopwatch();
        private Stopwatch SW_FillFromIsisImage_io = new Stopwatch();

        private Stopwatch SW_CreateIsisImage_PostMaster = new Stopwatch();
        private Stopwatch SW_FillFromIsisImage_PostMaster = new Stopwatch();

        private Stopwatch SW_CreateIsisImage_PostMaster_io = new Stopwatch();
        private Stopwatch SW_FillFromIsisImage_PostMaster_io = new Stopwatch();

        private Stopwatch SW_ProcessFull = new Stopwatch();
        /// <summary>
        /// This stopwatch is public because the bench never starts it itself; the caller runs it
        /// around the part of the work that the PostMaster counters are measured against.
        /// </summary>
        public Stopwatch SW_ProcessWithoutMaster = new Stopwatch();

        private Stopwatch SW_FITIO_LOAD = new Stopwatch();
        private Stopwatch SW_FITIO_SAVE = new Stopwatch();

        private RallazoBench()
        {
            
        }

        /// <summary>
        /// Resets every stage counter to zero and restarts the full-process stopwatch, so the
        /// totals from an earlier run don't carry over; Stopwatch.Start only adds to the time
        /// already on the clock.
        /// </summary>
        public void Start()
        {
            this.IsIO = false;
            SW_CreateIsisImage.Reset();
            SW_FillFromIsisImage.Reset();
            SW_CreateIsisImage_io.Reset();
            SW_FillFromIsisImage_io.Reset();

            SW_CreateIsisImage_PostMaster.Reset();
            SW_FillFromIsisImage_PostMaster.Reset();
            SW_CreateIsisImage_PostMaster_io.Reset();
            SW_FillFromIsisImage_PostMaster_io.Reset();

            SW_ProcessWithoutMaster.Reset();

            SW_FITIO_LOAD.Reset();
            SW_FITIO_SAVE.Reset();
            
            SW_ProcessFull.Restart();
        }

        public void Stop()
        {
            SW_ProcessFull.Stop();
        }

        /// <summary>
        /// Time adds up across calls, so several conversions in one run sum into the same counter.
        /// The PostMaster counter is started only if SW_ProcessWithoutMaster is running at this
        /// moment.
        /// </summary>
        public void CreateIsisImageStart()
        {
            if (this.IsIO)
            {
                SW_CreateIsisImage_io.Start();
                if(SW_ProcessWithoutMaster.IsRunning)
                    SW_CreateIsisImage_PostMaster_io.Start();
            }
            else
            {
                SW_CreateIsisImage.Start();
                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_CreateIsisImage_PostMaster.Start();
            }
        }

        /// <summary>
        /// The PostMaster counter is stopped only if SW_ProcessWithoutMaster is still running, so
        /// this stop should be paired with its start inside the same span.
        /// </summary>
        public void CreateIsisImageStop()
        {
            if (this.IsIO)
            {
                if (SW_CreateIsisImage_io.IsRunning)
                    SW_CreateIsisImage_io.Stop();

                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_CreateIsisImage_PostMaster_io.Stop();
            }
            else
            {
                if (SW_CreateIsisImage.IsRunning)
                    SW_CreateIsisImage.Stop();

                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_CreateIsisImage_PostMaster.Stop();
            }
        }

        /// <summary>
        /// Same routing as CreateIsisImageStart: the IsIO flag chooses between the plain and "_io"
        /// counters, and the PostMaster counter runs only inside the SW_ProcessWithoutMaster span.
        /// </summary>
        public void FillFromIsisImageStart()
        {
            if (this.IsIO)
            {
                SW_FillFromIsisImage_io.Start();
                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_FillFromIsisImage_PostMaster_io.Start();
            }
            else
            {
                SW_FillFromIsisImage.Start();
                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_FillFromIsisImage_PostMaster.Start();
            }
        }

        public void FillFromIsisImageStop()
        {
            if (this.IsIO)
            {
                SW_FillFromIsisImage_io.Stop();
                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_FillFromIsisImage_PostMaster_io.Stop();
            }
            else
            {
                SW_FillFromIsisImage.Stop();
                if (SW_ProcessWithoutMaster.IsRunning)
                    SW_FillFromIsisImage_PostMaster.Stop();
            }
        }

        /// <summary>
        /// Setting IsIO here makes any conversion timed before FitIoLoadStop count as I/O
        /// conversion time.
        /// </summary>
        public void FitIoLoadStart()
        {
            this.IsIO = true;
            SW_FITIO_LOAD.Start();
        }
        /// <summary>
        /// This clears IsIO whatever its earlier state was, so a load and a save that overlap share
        /// a single flag.
        /// </summary>
        public void FitIoLoadStop()
        {
            SW_FITIO_LOAD.Stop();
            this.IsIO = false;
        }

        public void FitIoSaveStart()
        {
            
            this.IsIO = true;
            SW_FITIO_SAVE.Start();
        }

        public void FitIoSaveStop()
        {
            SW_FITIO_SAVE.Stop();
            this.IsIO = false;
        }

        /// <summary>
        /// The "_ms" fields hold whole elapsed milliseconds; the double fields hold percentages
        /// computed by ComputeStats.
        /// </summary>
        public class RallazoBenchStats
        {
            public long totalTime_ms;
            public long totalProcessWithoutMaster_ms;
            public long fitsave_ms;
            public long fitload_ms;
            public long conv_createIsis_ms;
            public long conv_fillFromIsis_ms;
            
            public long conv_createIsis_io_ms;
            public long conv_fillFromIsis_io_ms;

            public long conv_createIsis_postmaster_ms;
            public long conv_fillFromIsis_postmaster_ms;

            public long conv_createIsis_postmaster_io_ms;
            public long conv_fillFromIsis_postmaster_io_ms;

            public double totalProcessWithoutMaster;
            public double fitsave;
            public double fitload;
            public double conv_createIsis;
            public double conv_fillFromIsis;
            public double conv_createIsis_io;
            public double conv_fillFromIsis_io;

            public double conv_createIsis_postmaster;
            public double conv_fillFromIsis_postmaster;

            public double conv_createIsis_postmaster_io;
            public double conv_fillFromIsis_postmaster_io;
        }

        /// <summary>
        /// Builds a percentage for each counter from raw ticks. Call it after Stop, once the
        /// full-process stopwatch has ticks on it: with zero ticks the double division gives
        /// infinity.
        /// </summary>
        public RallazoBenchStats ComputeStats()
        {

            // Example: the full process took 2,000,000 ticks and FIT save took 500,000, so unit is
            // 0.00005 and fitsave comes out as 25.0.
            double unit = 100.0 / Instance.SW_ProcessFull.ElapsedTicks;
            RallazoBenchStats stats = new RallazoBenchStats()
            {
                totalProcessWithoutMaster = SW_ProcessWithoutMaster.ElapsedTicks * unit,
                fitsave = SW_FITIO_SAVE.ElapsedTicks * unit,
                fitload = SW_FITIO_LOAD.ElapsedTicks * unit,
                conv_createIsis = SW_CreateIsisImage.ElapsedTicks * unit,
                conv_fillFromIsis = SW_FillFromIsisImage.ElapsedTicks * unit,
                conv_createIsis_io = SW_CreateIsisImage_io.ElapsedTicks * unit,
                conv_fillFromIsis_io = SW_FillFromIsisImage_io.ElapsedTicks * unit,
            };

            // The PostMaster counters are measured against SW_ProcessWithoutMaster rather than the
            // full process. For example, 250,000 ticks out of 1,000,000 gives 25.0.
            unit = 100.0 / Instance.SW_ProcessWithoutMaster.ElapsedTicks;
            stats.conv_createIsis_postmaster = SW_CreateIsisImage_PostMaster.ElapsedTicks * unit;
            stats.conv_fillFromIsis_postmaster = SW_FillFromIsisImage_PostMaster.ElapsedTicks * unit;
            stats.conv_createIsis_postmaster_io = SW_CreateIsisImage_PostMaster_io.ElapsedTicks * unit;
            stats.conv_fillFromIsis_postmaster_io = SW_FillFromIsisImage_PostMaster_io.ElapsedTicks * unit;

            stats.totalTime_ms = SW_ProcessFull.ElapsedMilliseconds;
            stats.totalProcessWithoutMaster_ms = SW_ProcessWithoutMaster.ElapsedMilliseconds;
            stats.fitsave_ms = SW_FITIO_SAVE.ElapsedMilliseconds;
            stats.fitload_ms = SW_FITIO_LOAD.ElapsedMilliseconds;
            stats.conv_createIsis_ms = SW_CreateIsisImage.ElapsedMilliseconds;
            stats.conv_fillFromIsis_ms = SW_FillFromIsisImage.ElapsedMilliseconds;
            stats.conv_createIsis_io_ms = SW_CreateIsisImage_io.ElapsedMilliseconds;
            stats.conv_fillFromIsis_io_ms = SW_FillFromIsisImage_io.ElapsedMilliseconds;

            stats.conv_createIsis_postmaster_ms = SW_CreateIsisImage_PostMaster.ElapsedMilliseconds;
            stats.conv_fillFromIsis_postmaster_ms = SW_FillFromIsisImage_PostMaster.ElapsedMilliseconds;
            stats.conv_createIsis_postmaster_io_ms = SW_CreateIsisImage_PostMaster_io.ElapsedMilliseconds;
            stats.conv_fillFromIsis_postmaster_io_ms = SW_FillFromIsisImage_PostMaster_io.ElapsedMilliseconds;

            return stats;
        }

        /// <summary>
        /// Gives raw milliseconds for the full process, FIT save and load, and the two non-I/O
        /// conversion counters.
        /// </summary>
        public string Report()
        {
            return "Process time: " + SW_ProcessFull.ElapsedMilliseconds.ToString() + "ms "
                +"FIT_SAVE time: " + SW_FITIO_SAVE.ElapsedMilliseconds.ToString() + "ms "
                +"FIT_LOAD time: " + SW_FITIO_LOAD.ElapsedMilliseconds.ToString() + "ms "
                +"CONV_CreateISIS_img: " + SW_CreateIsisImage.ElapsedMilliseconds.ToString() + "ms "
                +"CONV_FillFromISIS: " + Instance.SW_FillFromIsisImage.ElapsedMilliseconds.ToString() + "ms " ;
        }

        /// <summary>
        /// The percentages are formatted to one decimal place, and ToString uses the current
        /// culture, so the decimal separator follows the machine's locale.
        /// </summary>
        public string ReportPercent()
        {
            RallazoBenchStats stats = ComputeStats();
            return "FIT_SAVE ratio: " + stats.fitsave.ToString("0.0") + "% "
                + "FIT_LOAD ratio: " + stats.fitload.ToString("0.0") + "% "
                + "CONV_createISIS_image ratio: " + stats.conv_createIsis.ToString("0.0") + "% "
                + "CONV_FillFromIsis ratio: " + stats.conv_fillFromIsis.ToString("0.0") + "% ";
        }

        /// <summary>
        /// Produces semicolon-separated rows of name, milliseconds and percentage under a header
        /// row. The full process is written as a fixed 100, and the last row has no trailing
        /// newline.
        /// </summary>
        public string ReportCSV()
        {
            RallazoBenchStats stats = ComputeStats();

            return "Counter;total_time_ms;percentage;\n"
                +"Process Full;" + stats.totalTime_ms.ToString() + ";100;\n"
                +"Process Without Masters;" + stats.totalProcessWithoutMaster_ms.ToString() + ";" + stats.totalProcessWithoutMaster.ToString("0.00") + ";\n"
                + "FIT_SAVE time;" + stats.fitsave_ms.ToString() + ";" + stats.fitsave.ToString("0.00") + ";\n"
                + "FIT_LOAD time;" + stats.fitload_ms.ToString() + ";" + stats.fitload.ToString("0.00") + ";\n"
                + "CONV_CreateISIS_img;" + stats.conv_createIsis_ms.ToString() + ";" + stats.conv_createIsis.ToString("0.00") + ";\n"
                + "CONV_CreateISIS_img_IO;" + stats.conv_createIsis_io_ms.ToString() + ";" + stats.conv_createIsis_io.ToString("0.00") + ";\n"
                + "CONV_FillFromISIS;" + stats.conv_fillFromIsis_ms.ToString() + ";" + stats.conv_fillFromIsis.ToString("0.00") + ";\n"
                + "CONV_FillFromISIS_IO;" + stats.conv_fillFromIsis_io_ms.ToString() + ";" + stats.conv_fillFromIsis_io.ToString("0.00") + ";\n"
                + "CONV_CreateISIS_POSTMASTER_img;" + stats.conv_createIsis_postmaster_ms.ToString() + ";" + stats.conv_createIsis_postmaster.ToString("0.00") + ";\n"
                + "CONV_CreateISIS_POSTMASTER_img_IO;" + stats.conv_createIsis_postmaster_io_ms.ToString() + ";" + stats.conv_createIsis_postmaster_io.ToString("0.00") + ";\n"
                + "CONV_FillFromISIS_POSTMASTER;" + stats.conv_fillFromIsis_postmaster_ms.ToString() + ";" + stats.conv_fillFromIsis_postmaster.ToString("0.00") + ";\n"
                + "CONV_FillFromISIS_POSTMASTER_IO;" + stats.conv_fillFromIsis_postmaster_io_ms.ToString() + ";" + stats.conv_fillFromIsis_postmaster_io.ToString("0.00") + ";";
        }
    }
}
