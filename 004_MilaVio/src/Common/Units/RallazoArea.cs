/*
 * Describes a rectangular pixel area by its center and size, optionally bending its center line
 * along x with a polynomial, and derives integer edges from these values.
 */
using System;

namespace MilaVio.Common.Units
{
    public class RallazoArea
    {
        // Polynomial fit point
        /// <summary>
        /// If defined, return the polynom(x) value.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public Double Polynomials(double x)
        {
            // Evaluates the sum of c[i]·x^i with coefficients in ascending powers; an empty array
            // gives the flat value Y. Example: coefficients {10, 0.5} at x=4 give 12.
            double p = 0;
            if (PolynomialCoefficients.Length == 0)
                return Y;
            for (int i = 0; i < PolynomialCoefficients.Length; i++)
            {
                p += PolynomialCoefficients[i] * Math.Pow(x, i);
            }
            return p;
        }

        /// <summary>
        /// In pixels
        /// </summary>
        public Int32 Height
        {
            get; set;
        }
        /// <summary>
        /// In pixels
        /// </summary>
        public Int32 Width
        {
            get; set;
        }

        /// <summary>
        /// X center
        /// </summary>
        public Double X
        {
            get; set;
        }
        /// <summary>
        /// Y center
        /// </summary>
        public Double Y
        {
            get; set;
        }

        public int Left
        {
            get
            {
                // X is truncated first and Width/2 is an integer division. Example: X=10.7 and
                // Width=5 give Left 8 and Right 12, a span of 4.
                return ((int)X - Width / 2);
            }
        }
        public int Right
        {
            get
            {
                return ((int)X + Width / 2);
            }
        }
        public int Bottom
        {
            get
            {
                // Height/2 is integer division before the subtraction, then the result is
                // truncated toward zero; Top is the larger value. Example: Y=10.7 and Height=5
                // give Bottom 8 and Top 12.
                return (int)(Y - Height / 2);
            }
        }
        public int Top
        {
            get
            {
                return (int)(Y + Height / 2);
            }
        }
        public int BottomCurved(double x)
        {
            // Same offset as Bottom and Top, measured from the polynomial's value at x instead of
            // Y.
            return (int)(Polynomials(x) - Height / 2);
        }
        public int TopCurved(double x)
        {
            return (int)(Polynomials(x) + Height / 2);
        }
        public double[] PolynomialCoefficients
        {
            get; set;
        } = new Double[0];

        public RallazoArea()
        {
        }
        public RallazoArea(RallazoAreaInt area)
        {
            Set(area);
        }

        public RallazoAreaInt Rectangle
        {
            get
            {
                return new RallazoAreaInt()
                {
                    Left = (int)X - Width / 2,
                    Right = (int)X + Width / 2,
                    Top = (int)Y + Height / 2,
                    Bottom = (int)Y - Height / 2
                };
            }
        }

        public void Set(RallazoAreaInt area)
        {
            X = area.GetCenter_X();
            Width = area.Width;
            Y = area.GetCenter_Y();
            Height = area.Height;

            // Clearing the coefficients makes the copied area straight, so the curved edges fall
            // back to Y.
            PolynomialCoefficients = new double[] { };
        }

        public override string ToString()
        {
            return String.Format("Left:{0} Right:{1} Top:{2} Bottom:{3}", Left, Right, Top, Bottom);
        }
    }
}
