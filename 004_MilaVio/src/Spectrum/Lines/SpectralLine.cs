/*
 * Stores a wavelength with an optional name, which Duplicate copies and which prints either as a
 * bare number or as a labelled string.
 */
using System;

namespace MilaVio.Spectrum.Lines
{
	public class SpectralLine
	{
		public double Wavelength
		{
			get; set;
		}

		public string Name
		{
			get; set;
		} = "";

		public SpectralLine() { }
		
		public SpectralLine(double wavelength, String name)
		{
			Wavelength = wavelength;
			Name = name;
		}

		public SpectralLine Duplicate()
		{
			return new SpectralLine() { Wavelength = Wavelength, Name = Name };
		}

		/// <summary>
		/// Export the spectral wavelength with a specific format
		/// </summary>
		/// <param name="format">https://docs.microsoft.com/en-us/dotnet/standard/base-types/standard-numeric-format-strings</param>
		/// <returns></returns>
		public string ToString(string format)
		{
			return Wavelength.ToString(format);
		}

		public override string ToString()
		{
			return NameWithWavelength();
		}

		public string NameWithWavelength()
		{
			if (Name.Length > 0)
			{
				// "#.##" keeps at most two decimals and drops trailing zeros, so Hα at 6562.81
				// prints "Hα (6562.81)" and 3646.00 prints "3646".
				return Name + " (" + Wavelength.ToString("#.##") + ")";
			}
			else
			{
				return Wavelength.ToString("#.##");
			}
		}
	}
}
