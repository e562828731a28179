/*
 * Writes and reads single-HDU FITS files. Writing builds a header and data unit with nom.tam.fits,
 * and reading goes through FitsReader. A flat row-major buffer becomes an array of rows through
 * ToRows whenever a 2D layout is needed; otherwise a spectrum is written as one 1D array. Both
 * writers add their keywords to the library-built header, then pass it to Write, which creates or
 * overwrites the target file. LoadImage fills the FITS_2D header first and then copies its sizes
 * and exposure into the IsisImage.
 */
using System;
using System.IO;
using FITS;
using MilaVio.Common.Tools.Isis;
using nom.tam.fits;

namespace MilaVio.Img
{
    /// <summary>
    /// FITS files as the ISIS code writes them (FitsSource.ISIS): 32-bit integer images,
    /// and BeSS spectra in floating point with their wavelength calibration (CRVAL1, CDELT1).
    /// Reading goes through the FITS library (BSCALE and BZERO applied).
    /// </summary>
    public class FileFITS
    {
        /// <summary>
        /// Header of a BeSS file. naxis 0 or 1 writes a spectrum of the whole data; naxis 2 an
        /// image of naxis1 x naxis2.
        /// </summary>
        public class FITS
        {
            public int bitpix = -32;
            public int naxis = 0;
            public int naxis1 = 0;
            public int naxis2 = 0;
            public double exptime = 0;
            /// <summary>
            /// NaN means "not set": WriteBess then leaves CRVAL1 or CDELT1 out of the file instead
            /// of writing a number.
            /// </summary>
            public double crval1 = double.NaN;
            public double cdelt1 = double.NaN;
        }

        /// <summary>
        /// Header of a 2D integer image.
        /// </summary>
        public class FITS_2D
        {
            public int bitpix = 32;
            public int naxis1 = 0;
            public int naxis2 = 0;
            /// <summary>
            /// writeFits32 writes these as BSCALE and BZERO, and LoadImage fills them from the
            /// file's linear coefficients; the pixel values themselves are never rescaled on
            /// writing.
            /// </summary>
            public double bscale = 1;
            public double bzero = 0;
            public double exptime = 0;
        }

        public void writeFits32(string filename, IsisImage image, FITS_2D header)
        {
            // imax is the row width and jmax the row count, so pic must hold imax x jmax values;
            // for example imax 4 and jmax 2 needs 8 values.
            ImageData data = new ImageData(ToRows(image.pic, image.imax, image.jmax));
            Header fitsHeader = new Header(data);
            fitsHeader.AddValue("BSCALE", header.bscale, "");
            fitsHeader.AddValue("BZERO", header.bzero, "");
            fitsHeader.AddValue("EXPTIME", header.exptime, "Exposure time (s)");
            Write(filename, fitsHeader, data);
        }

        public void writeFits_Bess(string filename, float[] data, FITS header)
        {
            // Only naxis 2 splits the data, into naxis2 rows of naxis1 values (naxis1 100 and
            // naxis2 3 needs 300 values); naxis 0, 1 or anything else writes the whole array as a
            // single 1D spectrum.
            WriteBess(filename, header.naxis == 2 ? new ImageData(ToRows(data, header.naxis1, header.naxis2)) : new ImageData(data), header);
        }

        public void writeFits_Bess_double(string filename, double[] data, FITS header)
        {
            WriteBess(filename, header.naxis == 2 ? new ImageData(ToRows(data, header.naxis1, header.naxis2)) : new ImageData(data), header);
        }

        public bool LoadImage(string filename, out IsisImage image, out FITS_2D header)
        {
            image = new IsisImage();
            header = new FITS_2D();
            int[] pic;
            FitsHeader fitsHeader;
            // On any failure the method returns false, and image and header keep their new default
            // values.
            if (!FitsReader.LoadImage_Int32(filename, 1, out pic, out fitsHeader))
                return false;
            // Width and height are required. BITPIX and the scale coefficients are read without
            // checking the result, and EXPTIME is set only when the key exists, so a file without
            // it keeps exposure 0.
            if (!fitsHeader.GetWidth(out header.naxis1) || !fitsHeader.GetHeight(out header.naxis2))
                return false;
            fitsHeader.GetKey("BITPIX", out header.bitpix);
            fitsHeader.GetLinearCoef(out header.bscale, out header.bzero);
            FitsKey exptime;
            if (fitsHeader.GetKey("EXPTIME", out exptime))
                header.exptime = exptime.KEYVAL_DOUBLE;

            image.imax = header.naxis1;
            image.jmax = header.naxis2;
            image.pic = pic;
            image.exposure = header.exptime;
            return true;
        }

        private static void WriteBess(string filename, ImageData data, FITS header)
        {
            Header fitsHeader = new Header(data);
            // CRPIX1 1 ties CRVAL1 to the first pixel, so pixel n (counting from 1) has wavelength
            // CRVAL1 + (n-1) x CDELT1.
            fitsHeader.AddValue("CRPIX1", 1, "");
            if (!double.IsNaN(header.crval1))
                fitsHeader.AddValue("CRVAL1", header.crval1, "Wavelength of the first pixel (Angstrom)");
            if (!double.IsNaN(header.cdelt1))
                fitsHeader.AddValue("CDELT1", header.cdelt1, "Wavelength step (Angstrom/pixel)");
            fitsHeader.AddValue("CTYPE1", "Wavelength", "");
            fitsHeader.AddValue("CUNIT1", "Angstrom", "");
            fitsHeader.AddValue("EXPTIME", header.exptime, "Exposure time (s)");
            Write(filename, fitsHeader, data);
        }

        private static void Write(string filename, Header header, ImageData data)
        {
            Fits fits = new Fits();
            fits.AddHDU(FitsFactory.HDUFactory(header, data));
            // FileMode.Create truncates an existing file, and FileShare.Read lets other readers
            // open it while it is being written.
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fits.Write(fs);
            }
        }

        /// <summary>
        /// Rows of a row-major buffer; the buffer must hold width x height values.
        /// </summary>
        private static T[][] ToRows<T>(T[] buffer, int width, int height)
        {
            // For example, width 3, height 2 and buffer a..f give rows [a,b,c] and [d,e,f];
            // Array.Copy throws ArgumentException if the buffer holds fewer than width x height
            // values.
            T[][] rows = new T[height][];
            for (int y = 0; y < height; y++)
            {
                rows[y] = new T[width];
                Array.Copy(buffer, y * width, rows[y], 0, width);
            }
            return rows;
        }
    }
}
