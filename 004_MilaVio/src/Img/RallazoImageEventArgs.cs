/*
 * Wraps one acquired image for an event; the reference is kept as passed and remains settable
 * afterwards.
 */
using System;

namespace MilaVio.Img
{
	//**********************************************************
	public class RallazoImageEventArgs : System.EventArgs
	{
		public RallazoImageAcq Image { get; set; }

        public RallazoImageEventArgs(RallazoImageAcq p_rallazoImage)
        { Image = p_rallazoImage; }
	} // RallazoImageEventArgs
    //**********************************************************
}
