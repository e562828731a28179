/*
 * Supplies default comment text for FITS header keywords: each string constant holds the wording
 * for one keyword, and the static constructor adds each of them once to DIC_COMMENT, keyed by the
 * keyword as it appears in a header card. Several keys differ from the constant that supplies
 * their text, with hyphens where the constants use underscores (DATE_OBS under "DATE-OBS",
 * CCD_TEMP under "CCD-TEMP", MIPS_HI under "MIPS-HI") or with other names (CROP_STARTX under
 * "CROP_X", SENSOR_W under "SENSOR_X"). Lookups must therefore use the dictionary key, not the
 * constant's name. The dictionary is filled once, before DIC_COMMENT is first used; reading a
 * const alone does not run the static constructor, because a const is compiled into the code that
 * reads it.
 */
namespace FITS
{
    public class FitsComments
    {
        #region FITS keyword comments constants

        public const string SIMPLE = "";
        public const string BITPIX = "bits per data value";
        public const string NAXIS = "Number of data axes";
        public const string NAXIS1 = "Length of data axis 1";
        public const string NAXIS2 = "Length of data axis 2";
        /// <summary>
        /// BZERO and BSCALE are the two terms of the FITS linear scaling, physical = BZERO + BSCALE
        /// × stored; FitsHeader.GetLinearCoef reads these two keys, with 0 and 1 as its defaults.
        /// </summary>
        public const string BZERO = "zero point in scaling equation";
        public const string BSCALE = "linear factor in scaling equation";
        /// <summary>
        /// BIN1/BIN2 and XBINNING/YBINNING hold the same text, so both namings of the binning keys
        /// get the same card comment.
        /// </summary>
        public const string BIN1 = "Binning on axis 1";
        public const string BIN2 = "Binning on axis 2";
        public const string XBINNING = "Binning on axis 1";
        public const string YBINNING = "Binning on axis 2";

        public const string DATE_OBS = "Date of observation start";
        public const string DATE_END = "Date of observation end";
        /// <summary>
        /// EXPTIME and EXPOSURE are separate keywords with separate entries; both texts state
        /// seconds through a leading [s] unit tag, the same pattern as the [adu] and [pixels] tags
        /// below.
        /// </summary>
        public const string EXPTIME = "[s] Total observation duration";
        public const string EXPTIME2 = "Exposure decomposition";
        public const string CCD_TEMP = "[deg] Camera sensor temperature";
        public const string EXPOSURE = "[s] Total time of exposure";

        public const string OBJNAME = "Object name";
        public const string OBSERVER = "Observer name";
        public const string TELESCOP = "Telescope";
        public const string DETNAM = "Camera (detector) name";
        public const string INSTRUME = "Instrument name";
        public const string SWCREATE = "Software used to generate this file";
        public const string BSS_SITE = "Observation site";
        public const string BSS_LONG = "Observation site longitude";
        public const string BSS_LAT = "Observation site latitude";
        public const string BSS_ELEV = "Observation site elevation";
        public const string BSS_VHEL = "[km/s] Heliocentric velocity";
        public const string BSS_INST = "Instrument name";
        public const string BSS_ORD = "Root filename for Echelle spectrum";
        public const string ORDER = "Spectrum order number for Echelle spectrum";

        public const string BSS_COSM = "No cosmic correction";
        public const string BSS_NORM = "No normalization applied";
        public const string BSS_TELL = "Correction for telluric lines";

        public const string BSS_ITRP = "Instrument Typical Resolving Power (Indicative)";
        public const string BSS_SRPW = "Spectra Resolving Power Wavelength";

        /// <summary>
        /// The GEO_* texts describe the same site values as BSS_LONG, BSS_LAT and BSS_ELEV, but
        /// they are distinct keywords, each with its own dictionary entry.
        /// </summary>
        public const string GEO_LONG = "Obs. geographic longitude";
        public const string GEO_LAT = "Obs. geographic latitude";
        public const string GEO_ELEV = "Obs. geographic elevation";
        public const string JD_OBS = "JD start observation";
        public const string JD_MID = "JD mid observation";
        public const string JD_HEL = "JD heliocentric mid-obs";
        public const string COMMENT = "descriptive comment";
        public const string COMMENT2 = "";
        /// <summary>
        /// These three describe a linear wavelength axis, where the wavelength at pixel p is CRVAL1
        /// + (p − CRPIX1) × CDELT1; with CRVAL1 = 6500, CDELT1 = 0.5 and CRPIX1 = 1, pixel 3 lies
        /// at 6501 Angstrom.
        /// </summary>
        public const string CRVAL1 = "Wavelength pixel start (Angstrom)";
        public const string CDELT1 = "Wavelength pixel step (Angstrom)";
        public const string CRPIX1 = "Pixel start";
        public const string CTYPE1 = "Axis 1 description";
        public const string CUNIT1 = "Axis 1 unit";
        public const string CTYPE2 = "Axis 2 description";
        public const string CUNIT2 = "Axis 2 unit";
        public const string POLANGLE = "Angle of half wave plate";

        // FITS statistics comments

        public const string MEAN = "[adu] mean value for all pixels";
        /// <summary>
        /// The statistics texts carry the [adu] raw-count unit tag; BGMEAN and SKYLEVEL share the
        /// same wording.
        /// </summary>
        public const string SIGMA = "[adu] std sigma value for all pixels";
        public const string DATAMAX = "[adu] maximum value for all pixels";
        public const string DATAMIN = "[adu] minimum value for all pixels";
        public const string BGMEAN = "[adu] mean value for background pixels";
        public const string BGSIGMA = "[adu] std sigma value for background pixels";
        public const string SKYLEVEL = "[adu] mean value for background pixels";

        public const string MIPS_HI = "[adu] High cut for visualisation for MiPS";
        public const string MIPS_LO = "[adu] Low cut for visualisation for MiPS";
        public const string CONTRAST = "[adu] Pixel contrast";
        public const string NBSTARS = "Number stars detected";
        public const string FWHM = "[pixels] Full Width at Half Maximum";
        public const string D_FWHM = "[pixels] FWHM dispersion";

        /// <summary>
        /// FitsHeader.GetFitsFormat writes XTENSION, PCOUNT and GCOUNT near the top of a header,
        /// and GetHduDataByteCount uses PCOUNT and GCOUNT to size the data unit.
        /// </summary>
        public const string EXTNAME = "Extension name";
        public const string XTENSION = "Extension type";
        public const string PCOUNT = "Special data area size";
        public const string GCOUNT = "Number of random group";
        public const string TFIELDS = "Number of field in each row";
        /// <summary>
        /// TFORM, TTYPE, TDISP and TUNIT are keyed without a column number, while binary-table
        /// cards name each column (TFORM1, TFORM2, ...), so only an exact "TFORM" lookup finds this
        /// text.
        /// </summary>
        public const string TFORM = "Data format for field";
        public const string TTYPE = "Label for field";
        public const string TDISP = "Recommended display format";
        public const string TUNIT = "Physical unit of field";

        /// <summary>
        /// The crop positions count from 1, as their texts state.
        /// </summary>
        public const string CROP_STARTX = "Sensor left cropping start position (first pixel=1)";
        public const string CROP_STARTY = "Sensor Top cropping start position (first pixel=1)";
        public const string ROTATION = "A 90 degrees rotation has been applied to the sensor image";
        public const string SENSOR_W = "Sensor width";
        public const string SENSOR_H = "Sensor height";
        public const string GAIN = "Gain";
        public const string OFFSET = "Offset";

        #endregion

        #region dic_Comments

        /// <summary>
        /// Dictionary for default keyword comments
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> DIC_COMMENT = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a key that is already present, so a repeated keyword here would
        /// make the type initializer fail, and every later use of DIC_COMMENT would throw
        /// TypeInitializationException. The default comparer is ordinal and case-sensitive, so a
        /// lookup of "date-obs" finds nothing.
        /// </summary>
        static FitsComments()
        {
            DIC_COMMENT.Add("DATE-OBS", DATE_OBS);
            DIC_COMMENT.Add("DATE-END", DATE_END);
            DIC_COMMENT.Add("OBJNAME", OBJNAME);
            DIC_COMMENT.Add("OBSERVER", OBSERVER);
            DIC_COMMENT.Add("TELESCOP", TELESCOP);
            DIC_COMMENT.Add("DETNAM", DETNAM);
            DIC_COMMENT.Add("INSTRUME", INSTRUME);
            DIC_COMMENT.Add("SWCREATE", SWCREATE);
            DIC_COMMENT.Add("BSS_SITE", BSS_SITE);
            DIC_COMMENT.Add("BSS_INST", BSS_INST);
            DIC_COMMENT.Add("BSS_LONG", BSS_LONG);
            DIC_COMMENT.Add("BSS_LAT", BSS_LAT);
            DIC_COMMENT.Add("BSS_ELEV", BSS_ELEV);
            DIC_COMMENT.Add("BSS_VHEL", BSS_VHEL);
            DIC_COMMENT.Add("BSS_ITRP", BSS_ITRP); 
            DIC_COMMENT.Add("BSS_SRPW", BSS_SRPW);
            DIC_COMMENT.Add("GEO_LONG", GEO_LONG);
            DIC_COMMENT.Add("GEO_LAT", GEO_LAT);
            DIC_COMMENT.Add("GEO_ELEV", GEO_ELEV);
            DIC_COMMENT.Add("JD-HEL", JD_HEL);
            DIC_COMMENT.Add("JD-MID", JD_MID);
            DIC_COMMENT.Add("JD-OBS", JD_OBS);
            // COMMENT2 is an ordinary key here; FitsHeader stores repeated COMMENT cards as
            // COMMENT#2, COMMENT#3 and so on, and those names are not in this dictionary.
            DIC_COMMENT.Add("COMMENT", COMMENT);
            DIC_COMMENT.Add("COMMENT2", COMMENT2);
            DIC_COMMENT.Add("SIMPLE", SIMPLE);
            DIC_COMMENT.Add("BITPIX", BITPIX);
            DIC_COMMENT.Add("NAXIS", NAXIS);
            DIC_COMMENT.Add("NAXIS1", NAXIS1);
            DIC_COMMENT.Add("NAXIS2", NAXIS2);
            DIC_COMMENT.Add("BIN1", BIN1);
            DIC_COMMENT.Add("BIN2", BIN2);
            DIC_COMMENT.Add("XBINNING", XBINNING);
            DIC_COMMENT.Add("YBINNING", YBINNING);
            DIC_COMMENT.Add("BZERO", BZERO);
            DIC_COMMENT.Add("BSCALE", BSCALE);
            DIC_COMMENT.Add("CRVAL1", CRVAL1);
            DIC_COMMENT.Add("CDELT1", CDELT1);
            DIC_COMMENT.Add("CRPIX1", CRPIX1);
            DIC_COMMENT.Add("CTYPE1", CTYPE1);
            DIC_COMMENT.Add("CUNIT1", CUNIT1);
            DIC_COMMENT.Add("CTYPE2", CTYPE2);
            DIC_COMMENT.Add("CUNIT2", CUNIT2);
            DIC_COMMENT.Add("EXPTIME", EXPTIME);
            DIC_COMMENT.Add("EXPTIME2", EXPTIME2);
            DIC_COMMENT.Add("CCD-TEMP", CCD_TEMP);
            DIC_COMMENT.Add("EXPOSURE", EXPOSURE);
            DIC_COMMENT.Add("POLANGLE", POLANGLE);
            DIC_COMMENT.Add("MEAN", MEAN);
            DIC_COMMENT.Add("SIGMA", SIGMA);
            DIC_COMMENT.Add("DATAMAX", DATAMAX);
            DIC_COMMENT.Add("DATAMIN", DATAMIN);
            DIC_COMMENT.Add("BGMEAN", BGMEAN);
            DIC_COMMENT.Add("BGSIGMA", BGSIGMA);
            DIC_COMMENT.Add("SKYLEVEL", SKYLEVEL);
            DIC_COMMENT.Add("MIPS-HI", MIPS_HI);
            DIC_COMMENT.Add("MIPS-LO", MIPS_LO);
            DIC_COMMENT.Add("CONTRAST", CONTRAST);
            DIC_COMMENT.Add("NBSTARS", NBSTARS);
            DIC_COMMENT.Add("FWHM", FWHM);
            DIC_COMMENT.Add("D_FWHM", D_FWHM);
            DIC_COMMENT.Add("EXTNAME", EXTNAME);
            DIC_COMMENT.Add("XTENSION", XTENSION);
            DIC_COMMENT.Add("BSS_COSM", BSS_COSM);
            DIC_COMMENT.Add("BSS_NORM", BSS_NORM);
            DIC_COMMENT.Add("BSS_TELL", BSS_TELL);
            DIC_COMMENT.Add("GCOUNT", GCOUNT);
            DIC_COMMENT.Add("PCOUNT", PCOUNT);
            DIC_COMMENT.Add("TFIELDS", TFIELDS);
            DIC_COMMENT.Add("TFORM", TFORM);
            DIC_COMMENT.Add("TTYPE", TTYPE);
            DIC_COMMENT.Add("TDISP", TDISP);
            DIC_COMMENT.Add("TUNIT", TUNIT);
            DIC_COMMENT.Add("BSS_ORD", BSS_ORD);
            DIC_COMMENT.Add("ORDER", ORDER);
            DIC_COMMENT.Add("CROP_X", CROP_STARTX);
            DIC_COMMENT.Add("CROP_Y", CROP_STARTY);
            DIC_COMMENT.Add("ROTATION", ROTATION);
            DIC_COMMENT.Add("SENSOR_X", SENSOR_W);
            DIC_COMMENT.Add("SENSOR_Y", SENSOR_H);
            DIC_COMMENT.Add("GAIN", GAIN);
            DIC_COMMENT.Add("OFFSET", OFFSET);
        }

        #endregion
    }
}
