/*
 * Holds the state of an automatic dispersion search. DispersionAuto_combinaison keeps the
 * lowest-residual candidate (i, j, k) seen so far with its line wavelengths and polynomial, and
 * DispersionAutoResults gathers the arrays and values of a finished search. Every array starts
 * empty, not null.
 */
using System;
using System.Text;

namespace MilaVio.Observation.Process.Dispersion {
	internal class DispersionAuto_combinaison {
		/// <summary>
		/// Starting at double.MaxValue lets any finite residual win on the first BestOf call.
		/// </summary>
		public double ResTotMin = double.MaxValue;
		public double ResTotMin2 = double.MaxValue;
		public double ResTotMin3 = double.MaxValue;
		public int i;
		public int j;
		public int k;
		public double[] RaiesOptimLambda = new double[0];
		public double[] Poly2_Optimal = new double[0];
		public double RMS;


		/// <summary>
		/// Each coefficient is printed with three decimals followed by "; ".
		/// </summary>
		public override string ToString() {
			var poly2AsString = new StringBuilder(Poly2_Optimal.Length);
			foreach (var p in Poly2_Optimal) {
				poly2AsString.Append(p.ToString("0.000") + "; ");
			}
			return String.Format("i:{0} j:{1} k:{2} RMS:{3}, coef={4} ", i, j, k, RMS, poly2AsString.ToString());
		}

		/// <summary>
		/// A candidate is kept only when its residual is strictly lower, so ties keep the earlier
		/// one. Older minima shift down: after residuals 5, 3 and 2 the three fields hold 2, 3 and
		/// 5. The arrays are stored by reference, and RMS is not set here.
		/// </summary>
		public void BestOf(double[] RaiesDetecLambda, double ResiduTotal, int p_i, int p_j, int p_k, Double[] tcoeff) {
			if (ResiduTotal < ResTotMin) {
				this.RaiesOptimLambda = RaiesDetecLambda;
				this.ResTotMin3 = ResTotMin2;
				this.ResTotMin2 = ResTotMin;
				this.ResTotMin = ResiduTotal;
				this.i = p_i;
				this.j = p_j;
				this.k = p_k;
				this.Poly2_Optimal = tcoeff;
			}
		}
	}

	internal class DispersionAutoResults {
		public double Seuil = 0;
		public double[] SpectreArNeCorrige = new double[0];
		public double[] Continuum = new double[0];
		public double[] RaiesDetecteesPix = new double[0];
		public double[] RaiesRefIdentLam = new double[0];
		public double[] RaiesDetIdentLam = new double[0];
		public double[] RaiesDetIdentPix = new double[0];
		public double[] RaiesDetExploiteesPix = new double[0];
		public double[] RaiesDetExploiteesLam = new double[0];
		public double[] TCoeff = new double[0];
		public double[] Deltas = new double[0];
		public double ResTotMin = 0;
		public double RMS = 0;
		public int NbRaiesExploitees = 0;

	}
}
