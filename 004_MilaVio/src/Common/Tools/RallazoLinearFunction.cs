namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Linear function between 2 values (points on a graph)
	/// </summary>
	public class RallazoLinearFunction
	{
		public double X1;
		public double X2;
		public double Y1;
		public double Y2;

		private double m_A;
		public double A
		{
			get { return m_A; }
		}
		private double m_B;
		public double B
		{
			get { return m_B; }
		}

		public RallazoLinearFunction(double x1, double x2, double y1, double y2)
		{
			this.X1 = x1;
			this.X2 = x2;
			this.Y1 = y1;
			this.Y2 = y2;

			this.ComputeCoefficients();
		}

		private void ComputeCoefficients()
		{
			// X1 equal to X2 divides by zero, which gives an infinite or NaN slope. Example: (0,1)
			// and (2,5) give A = 2 and B = 1.
			m_A = ((this.Y2 - this.Y1)/(this.X2 - this.X1));
			m_B = this.Y1 - this.m_A*this.X1;
		}
		/// <summary>
		/// Get the Y value for the initial graph point typed X
		/// </summary>
		public double Get(double x)
		{
			return m_A * x + m_B;
		}
	}
}
