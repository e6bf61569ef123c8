using System;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// Where the Try... methods leave their failure.
	/// </summary>
	public class ExecContext
	{
		public Exception LastException { get; set; }
	}

	public class Controller
	{
		private ExecContext mExecContext = new ExecContext();

		public ExecContext ExecContext
		{
			get { return mExecContext; }
			set { mExecContext = value; }
		}
	}
}
