/*
 * Wraps a CNF device and owns the FBF list it builds in its constructor, passing itself as that
 * list's owner. GB returns the static Names array, set once by the static constructor, while EB,
 * HB and IB return fixed values.
 */
namespace A
{
	internal class EBF : RJH, IJH
	{
		internal static string[] Names;

		private CNF device;

		private FBF applications;

		public EBF(CNF device)
		{
			this.device = device;
			applications = new FBF(this);
		}

		static EBF()
		{
			Names = new string[] { XNF.I(1) };
		}

		public CNF GZ
		{
			get { return device; }
		}

		public TJH AP
		{
			get { return applications; }
		}

		public bool EB
		{
			get { return false; }
		}

		public string[] GB
		{
			get { return Names; }
		}

		public OIH HB
		{
			get { return null; }
		}

		public JJH IB
		{
			get { return JJH.Application; }
		}
	}
}
