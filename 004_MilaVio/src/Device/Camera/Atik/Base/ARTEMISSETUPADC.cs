namespace MilaVio.Device.Camera.Atik.Base
{
	/// <summary>
	/// Each register is a multiple of 0x400, which keeps it clear of the low value bits; the
	/// trailing comments give the value range for each.
	/// </summary>
	public enum ARTEMISSETUPADC
	{
		ARTEMIS_SETUPADC_MODE = 0x000,			// 0, 1 or 2
		ARTEMIS_SETUPADC_OFFSETR = 0x400,		// 0 to 31 (0 to 28 for M25C)
		ARTEMIS_SETUPADC_OFFSETG = 0x800,		// 0 to 31 (0 to 28 for M25C)
		ARTEMIS_SETUPADC_OFFSETB = 0xC00,		// 0 to 31 (0 to 28 for M25C)
		ARTEMIS_SETUPADC_GAINR = 0x1000,		// 0 or 1
		ARTEMIS_SETUPADC_GAING = 0x1400,			// 0 or 1
		ARTEMIS_SETUPADC_GAINB = 0x1800,			// 0 or 1
	}
}
